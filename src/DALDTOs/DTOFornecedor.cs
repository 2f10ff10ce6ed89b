/*
 * Holds one supplier's key, its name and whether it is active, plus an internal code.
 */
namespace ContabilidadeDAL.DALDTOs
{
    public class DTOFornecedor
    {
        public int PK_Fornecedor { get; set; }
        public string Nome_Fornecedor { get; set; }
        public bool Fornecedor_Activo { get; set; }
        /// <summary>Negativo num fornecedor interno da escola.</summary>
        public int Codigo_Interno { get; set; }
    }
}
