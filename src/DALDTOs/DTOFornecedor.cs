namespace ContabilidadeDAL.DALDTOs
{
    public class DTOFornecedor
    {
        public int PK_Fornecedor { get; set; }
        public string Nome_Fornecedor { get; set; }
    }
}
