/*
 * One resolved line of a needs request as the voice reads it: product, quantity, price, VAT and
 * total, the fólio and rubrica, and whether it is committed (cabimentada) and authorised.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    public class LinhaRNVoz
    {
        public int IdProduto { get; set; }
        public string Produto { get; set; }
        public double Quantidade { get; set; }
        public double PrecoUnitario { get; set; }
        public int IdIva { get; set; }
        public double TaxaIva { get; set; }
        public string Iva { get; set; }
        public double Total { get; set; }
        public int IdFolio { get; set; }
        public int Folio { get; set; }
        /// <summary>O fólio veio do histórico do produto, não do pedido.</summary>
        public bool FolioSugerido { get; set; }
        public int IdClassificacao { get; set; }
        public string Rubrica { get; set; }
        public bool Cabimentada { get; set; }
        public bool Autorizada { get; set; }
    }
}
