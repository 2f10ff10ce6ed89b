/*
 * Holds one folio's expense budget, with both the key and the number or text shown for the folio,
 * its funding source and its activity.
 */
namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>O orçamento de despesa de um fólio.</summary>
    public class DTOOrcamento
    {
        public int PK_Orcamento { get; set; }
        public int _FKFolio { get; set; }
        public int _NumFolio { get; set; }
        public string _DescricaoFolio { get; set; }
        public int fk_FonteFinanciamento { get; set; }
        public string Num_FonteFinanciamento { get; set; }
        public int FK_Atividade { get; set; }
        public string Num_Atividade { get; set; }
    }
}
