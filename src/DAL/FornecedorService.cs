/*
 * The suppliers (table Fornecedor).
 */
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class FornecedorService
    {
        /// <summary>O fornecedor com este NIF, ou null.</summary>
        public DTOFornecedor GetDadosFornecedorPeloNIF(int nif)
        {
            using (var ligacao = DB.Ligacao())
            using (var comando = ligacao.CreateCommand())
            {
                comando.CommandText = "SELECT PK_Fornecedor, Nome_Fornecedor FROM Fornecedor WHERE NIF = @nif";
                comando.Parameters.AddWithValue("@nif", nif.ToString("000000000"));
                using (var r = comando.ExecuteReader())
                {
                    return r.Read() ? new DTOFornecedor { PK_Fornecedor = r.GetInt32(0), Nome_Fornecedor = r.GetString(1) } : null;
                }
            }
        }
    }
}
