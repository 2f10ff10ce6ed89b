/*
 * Holds a supplier's identifier and name with no logic; EntidadesAcessService.PorNif fills it from
 * the supplier lookup, and the needs-request and commitment services as FornecedorRN.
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

    /// <summary>Um fornecedor escolhido para uma RN, um compromisso ou um pagamento.</summary>
    public class FornecedorRN : EntidadeVoz
    {
    }
}
