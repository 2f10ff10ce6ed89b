/*
 * Describes one commitment line tied to a needs-list line through NumeroRN and IdLinhaRN. It holds
 * the product, quantity, unit price, VAT id and rate, the totals without and with VAT, and the
 * amount cabimentado together with its cabimento number.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Linha de um compromisso ligada a uma linha de uma Relação de Necessidades.</summary>
    public class LinhaCompromissoVoz
    {
        public int NumeroRN { get; set; }
        public int Linha { get; set; }
        public int IdLinhaRN { get; set; }
        public int IdProduto { get; set; }
        public string Produto { get; set; }
        public double Quantidade { get; set; }
        public double PrecoUnitario { get; set; }
        public double TotalSemIva { get; set; }
        public int IdIva { get; set; }
        public double TaxaIva { get; set; }
        public double ValorIva { get; set; }
        public double TotalComIva { get; set; }
        public double Cabimento { get; set; }
        public int NumeroCabimento { get; set; }
    }
}
