/*
 * Describes one real needs-list line offered to a commitment. It holds the product, quantity, unit
 * price, value without VAT and the amount already cabimentado, along with the folio id and number,
 * FF, the rubric id with its classification, alinea and sub-alinea, and an economato flag.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Uma linha de uma Relação de Necessidades real
    /// a ser usada no compromisso (requisição). ``ValorCabimentado`` traz o que já está
    /// cabimentado para esta linha.</summary>
    public class LinhaRNRequisicao
    {
        public int Linha { get; set; }
        public int IdLinhaRN { get; set; }
        public int IdProduto { get; set; }
        public string Produto { get; set; }
        public double Quantidade { get; set; }
        public double PrecoUnitario { get; set; }
        public double ValorSemIva { get; set; }
        public double ValorCabimentado { get; set; }
        public int IdFolio { get; set; }
        public int Folio { get; set; }
        public string FF { get; set; }
        public int IdClassificacao { get; set; }
        public string Rubrica { get; set; }
        public string Classificacao { get; set; }
        public string Alinea { get; set; }
        public string SubAlinea { get; set; }
        public bool Economato { get; set; }
    }
}
