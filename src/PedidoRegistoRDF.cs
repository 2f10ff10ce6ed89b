/*
 * Holds the RDF fields of one record, identified by Registo: the optional number, the invoice
 * data, the entity type and account, and the entries file.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Campos próprios do RDF de cada registo.</summary>
    public class PedidoRegistoRDF
    {
        public int Registo { get; set; }
        public int? NumeroRDF { get; set; }
        public string NumeroFatura { get; set; }
        public string DataFatura { get; set; }
        public string TipoConta { get; set; }
        public string Conta { get; set; }
        public int? IdLancamentoTipo { get; set; }
        public string LancamentoTipo { get; set; }
    }
}
