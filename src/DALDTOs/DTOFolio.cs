namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Um fólio (folha do orçamento) com a sua fonte de financiamento e atividade.</summary>
    public class DTOFolio
    {
        public int PK_Folio { get; set; }
        public int Tipo_Folio { get; set; }
        public string Descricao_Folio { get; set; }
        public int FK_FonteFinanciamento { get; set; }
        public string Descricao_FonteFinanciamento { get; set; }
        public int FK_Atividade { get; set; }
        public string Descricao_Atividade { get; set; }
        public bool Ativo { get; set; }
    }
}
