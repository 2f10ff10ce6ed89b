/*
 * Carries one RDF line of the request: its line number and total without VAT.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Total da linha do RDF acessível — só a linha e o valor.</summary>
    public class PedidoLinhaRDF
    {
        public int Linha { get; set; }
        public double TotalSemIva { get; set; }
    }
}
