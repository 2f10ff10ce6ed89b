/*
 * The suppliers (table Fornecedor).
 */
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class FornecedorService
    {
        /// <summary>O fornecedor com este NIF, ou null.</summary>
        public DTOFornecedor GetDadosFornecedorPeloNIF(int nif)
        {
            return DB.Lista("SELECT PK_Fornecedor, Nome_Fornecedor FROM Fornecedor WHERE NIF = @nif",
                r => new DTOFornecedor { PK_Fornecedor = r.GetInt32(0), Nome_Fornecedor = r.GetString(1) },
                ("@nif", nif.ToString("000000000"))).FirstOrDefault();
        }
    }
}
