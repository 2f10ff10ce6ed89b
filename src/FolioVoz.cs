/*
 * Holds no logic: each property is set and read as it is, and the funding-source and activity
 * numbers are kept as strings rather than integers.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Uma pasta (folio) nas acessibilidades: número, descrição, fonte de financiamento, atividade
    /// e se tem orçamento.
    /// </summary>
    public class FolioVoz
    {
        public int IdFolio { get; set; }
        public int Numero { get; set; }
        public string Descricao { get; set; }
        public string NumeroFF { get; set; }
        public string NumeroAtividade { get; set; }
        public bool TemOrcamento { get; set; }
    }
}
