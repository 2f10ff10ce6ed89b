namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Uma rubrica (classificação económica) que um produto pode ter; ClassifAA marca uma classificação do ano anterior.</summary>
    public class DTORelacaoProdutoClassEc
    {
        public int FK_Classificacao_Economica { get; set; }
        public string Classificacao_Economica { get; set; }
        public string _ClassifAlinea { get; set; }
        public string _ClassifSubAlinea { get; set; }
        public string _DescricaoClassificacao { get; set; }
        public bool ClassifAA { get; set; }
    }
}
