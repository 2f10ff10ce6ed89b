/*
 * Holds a launch type's id, name, default flag and analytic account lines. Linhas starts as an
 * empty list, so callers can add lines straight away.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// As contas analíticas que um lançamento-tipo tem.
    /// </summary>
    public class AnaliticaVoz
    {
        public int IdLancamentoTipo { get; set; }

        public string Nome { get; set; }

        public bool PorDefeito { get; set; }

        public List<LinhaContaVoz> Linhas { get; set; } = new List<LinhaContaVoz>();
    }
}
