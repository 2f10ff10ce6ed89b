/*
 * Holds one working line of the RDF: the product, the total without VAT, the VAT rate and the
 * total with VAT.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Linha de TRABALHO do RDF: produto e totais sem e com IVA.</summary>
    public class LinhaRDFVoz
    {
        public int Linha { get; set; }
        public string Produto { get; set; }
        public double TotalSemIva { get; set; }
        public double TaxaIva { get; set; }
        public double TotalComIva { get; set; }
    }
}
