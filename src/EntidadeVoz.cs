/*
 * Holds a supplier's identifier and name with no logic; EntidadesAcessService.PorNif fills it from
 * the supplier lookup.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Uma entidade (fornecedor) nas acessibilidades: o seu identificador e nome.
    /// </summary>
    public class EntidadeVoz
    {
        public int IdFornecedor { get; set; }
        public string Nome { get; set; }
    }
}
