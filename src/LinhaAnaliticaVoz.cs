/*
 * Holds one working line of the analytic split. It starts from a real school line kept in Origem
 * and then receives its own student count and value, with the initial cost kept for reference. The
 * level codes and names default to "" for missing levels, and the teaching type defaults to Grupo.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Linha de TRABALHO da analítica: nasce das linhas reais da escola
    /// e depois o utilizador ajusta CADA UMA — alunos e valor.</summary>
    public class LinhaAnaliticaVoz
    {
        /// <summary>Código+nome de cada nível; vazio = não há nível.</summary>
        public string CodNivel1 { get; set; } = "";
        public string CodNivel2 { get; set; } = "";
        public string CodNivel3 { get; set; } = "";
        public string CodNivel4 { get; set; } = "";
        public string CodNivel5 { get; set; } = "";
        public string Nivel1 { get; set; } = "";
        public string Nivel2 { get; set; } = "";
        public string Nivel3 { get; set; } = "";
        public string Nivel4 { get; set; } = "";
        public string Nivel5 { get; set; } = "";
        public string ContaAnalitica { get; set; } = "";
        public string ContaRefletida { get; set; } = "";

        public ContabilidadeDAL.DAL.ContabilidadeAnaliticaService.TipoEnsino TipoEnsino { get; set; } = ContabilidadeDAL.DAL.ContabilidadeAnaliticaService.TipoEnsino.Grupo;

        /// <summary>Alunos desta linha de despesa (nº inteiro, como no ecrã).</summary>
        public int NumAlunos { get; set; }

        /// <summary>Valor proposto para o registo.</summary>
        public double Valor { get; set; }

        /// <summary>Custo inicial da linha, guardado para mostrar a referência.</summary>
        public double Custo { get; set; }

        /// <summary>Linha original da analítica de onde esta nasceu.</summary>
        public DALDTOs.DTOAnalitica.Linha Origem { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The strings and numbers become independent, but
        /// Origem stays the same object in the clone and the original, so changing its contents
        /// shows in both.
        /// </summary>
        public LinhaAnaliticaVoz Clonar()
        {
            return (LinhaAnaliticaVoz)MemberwiseClone();
        }
    }
}
