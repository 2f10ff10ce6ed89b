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
        public static string GetFF_113(int ano, string sufixo) { return Codigo("113" + sufixo); }

        public static string GetFF_119(int ano, string sufixo) { return Codigo("119" + sufixo); }

        public static string GetFF_121(int ano, string sufixo) { return Codigo("121" + sufixo); }

        public static string GetFF_123(int ano, string sufixo) { return Codigo("123" + sufixo); }

        public static string GetFF_129(int ano, string sufixo) { return Codigo("129" + sufixo); }

        public static string GetFF_243(int ano, string sufixo) { return Codigo("243" + sufixo); }

        public static string GetFF_288(int ano, string sufixo) { return Codigo("288" + sufixo); }

        private static string Codigo(string ff)
        {
            return DB.Lista("SELECT Num_FonteFinanciamento FROM FonteFinanciamento WHERE Num_FonteFinanciamento = @ff", r => r.GetString(0), ("@ff", ff)).FirstOrDefault() ?? "";
        }
    }
}
