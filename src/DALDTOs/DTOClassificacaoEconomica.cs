namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Uma classificação económica; Classif_1Parte é o capítulo (os dois primeiros algarismos).</summary>
    public class DTOClassificacaoEconomica
    {
        public int PK_ClassificacaoEconomica { get; set; }
        public string Classificacao_Economica { get; set; }
        public string Classif_Alinea { get; set; }
        public string Classif_SubAlinea { get; set; }
        public string Classif_Descricao { get; set; }
        public string Classif_1Parte { get; set; }
        /// <summary>Uma rubrica de aquisição de AA (só até 2022).</summary>
        public bool ClassifAA { get; set; }
    }
}
