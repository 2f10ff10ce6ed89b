/*
 * Holds the RDF screen fields filled before sending: the optional RDF number, the RDF and invoice
 * data, the entity type and account, and the optional entries file.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Dados próprios do ecrã de Faturação a Fornecedores, preenchidos antes do envio do
    /// pedido.</summary>
    public class PedidoRDFCriacao
    {
        public int? NumeroRDF { get; set; }
        public string DataRDF { get; set; }
        public string NumeroFatura { get; set; }
        public string DataFatura { get; set; }
        public string TipoConta { get; set; }
        public string Conta { get; set; }
        public int? IdLancamentoTipo { get; set; }
        public string LancamentoTipo { get; set; }
    }
}
