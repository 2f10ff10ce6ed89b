/*
 * The codes of the funding sources that the rules name by number: the base code followed by a
 * suffix, or "" when there is no such funding source.
 */
using System.Linq;
using ContabilidadeDAL.DALContab;

namespace ContabilidadeDAL.DAL
{
    public class FFService
    {
        public static string GetFF_119(int ano, string sufixo)
        {
            return Codigo("119" + sufixo);
        }

        private static string Codigo(string ff)
        {
            return DB.Lista("SELECT Num_FonteFinanciamento FROM FonteFinanciamento WHERE Num_FonteFinanciamento = @ff", r => r.GetString(0), ("@ff", ff)).FirstOrDefault() ?? "";
        }
    }
}
