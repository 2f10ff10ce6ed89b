/*
 * Replacement for InovarServices.DALDTOsSASE.DTORelacaoNecessidades, the ASE needs request of the
 * outside services. The layer only hands it on as null, so it has no members.
 */
namespace InovarServices.DALDTOsSASE
{
    public class DTORelacaoNecessidades
    {
    }
}

/*
 * Replacement for the InovarMais.Core.Cabimentos namespace, which RNEstadoAcessService imports
 * without using any of its types; the one internal class only makes the namespace exist.
 */
namespace InovarMais.Core.Cabimentos
{
    internal static class Cabimentos
    {
    }
}

/*
 * Replacement for the InovarMais.Core.DAL.Security namespace, which CompromissosAcessService
 * imports without using any of its types; the one internal class only makes the namespace exist.
 */
namespace InovarMais.Core.DAL.Security
{
    internal static class Security
    {
    }
}
