namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Um produto de um fornecedor; _CodigoInternoEscola não vazio marca um produto manual da escola.</summary>
    public class DTOProduto
    {
        public int PK_Produto { get; set; }
        public string Nome_Produto { get; set; }
        public int FK_IVA { get; set; }
        public string _CodigoInternoEscola { get; set; }
    }
}
