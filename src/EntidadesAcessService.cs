/*
 * Looks up a supplier by tax number (NIF) and returns its id and name through FornecedorService. A
 * not-found supplier and the special NIF both give a success with null data, and only a malformed
 * NIF gives a failure.
 */
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Entidades (fornecedores) procuradas pelo NIF; o NIF «999999999» não é da base.
    /// </summary>
    public class EntidadesAcessService
    {
        public ResultadoOperacao<EntidadeVoz> PorNif(string nif)
        {
            // Only spaces are removed, so "999 999 999" is caught by the next check but a NIF with
            // dots or dashes is not cleaned.
            nif = (nif ?? "").Replace(" ", "").Trim();
            // This value returns before validation and looks the same to the caller as a supplier
            // not found.
            if (nif == "999999999")
            {
                return ResultadoOperacao<EntidadeVoz>.Ok(null); // não é da base
            }

            // The NIF must pass UtilService.ValidaNIF and also fit in an int, since the lookup
            // takes a number.
            if (nif == "" || !UtilService.ValidaNIF(nif, true) || !int.TryParse(nif, out int nifNumerico))
            {
                return ResultadoOperacao<EntidadeVoz>.Falha("NIF inválido.");
            }

            var dto = new FornecedorService().GetDadosFornecedorPeloNIF(nifNumerico);
            // A primary key of 0 is treated as not found, giving a success with null data rather
            // than a failure.
            if (dto == null || dto.PK_Fornecedor == 0)
            {
                return ResultadoOperacao<EntidadeVoz>.Ok(null);
            }

            return ResultadoOperacao<EntidadeVoz>.Ok(new EntidadeVoz { IdFornecedor = dto.PK_Fornecedor, Nome = dto.Nome_Fornecedor });
        }
    }
}
