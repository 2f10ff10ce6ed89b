/*
 * Checks against the chart of accounts (table PlanoContas).
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;

namespace ContabilidadeDAL.DAL
{
    public class ValidacaoService
    {
        /// <summary>As contas que não estão no plano de contas, sem repetições.</summary>
        public List<string> CheckContasPocValidas(int ano, List<string> contas)
        {
            var plano = new HashSet<string>(DB.Lista("SELECT Conta FROM PlanoContas", r => r.GetString(0)));
            return (contas ?? new List<string>()).Where(c => !plano.Contains(c ?? "")).Distinct().ToList();
        }
    }
}
