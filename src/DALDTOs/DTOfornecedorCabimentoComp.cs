namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>O número de cabimento fixo de um fornecedor.</summary>
    public class DTOfornecedorCabimentoComp
    {
        public int PK_FornecedorCabComp { get; set; }
        public int NumCab { get; set; }
    }
}
