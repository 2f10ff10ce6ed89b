namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Os números de cabimento e de compromisso fixos de um fornecedor.</summary>
    public class DTOfornecedorCabimentoComp
    {
        public int PK_FornecedorCabComp { get; set; }
        public int NumCab { get; set; }
        public int NumComp { get; set; }
    }
}
