/*
 * Splits an amount across analytic cost lines in proportion to each line's pupil count, then moves
 * the rounding leftover onto one line so the parts add up to the rounded total. PorDefeito builds
 * the five default cycle lines with one pupil each, so splitting over them gives equal shares.
 * Escolher matches spoken text against launch types in three tiers, compares everything through
 * Normalizar, and reports failures by appending to the caller's error list. Every member is static
 * and no state is shared between calls.
 */
using ContabilidadeDAL.DAL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// As contas analíticas que um lançamento-tipo abre, e a repartição de um total por essas contas.
    /// São regras puras, feitas para receber os dados já lidos.
    /// </summary>
    public static class AnaliticaRDF
    {
        /// <summary>
        /// Reparte o total pelas contas proporcionalmente ao número de alunos de cada uma. O
        /// arredondamento é corrigido na maior conta quando a soma passa o total, e na menor quando
        /// fica aquém, para que as contas somem exatamente o pedido.
        /// </summary>
        public static List<LinhaAnaliticaVoz> Repartir(double valor, IList<LinhaAnaliticaVoz> linhas)
        {
            // A null or empty input returns an empty list before any division or any Max/Min over
            // an empty sequence.
            List<LinhaAnaliticaVoz> repartidas = new List<LinhaAnaliticaVoz>();
            if (linhas == null || linhas.Count == 0)
            {
                return repartidas;
            }
            double total = UtilService.Arredonda(valor, 2);
            int alunos = linhas.Sum(x => x.NumAlunos);
            // With zero pupils, porAluno stays 0 and every cost starts at 0. The whole total then
            // lands on the first line through the leftover step below.
            double porAluno = 0;
            if (alunos != 0)
            {
                porAluno = Math.Abs(total / alunos);
            }
            // The per-pupil share is taken as an absolute value and the sign is put back per line,
            // so a negative total gives negative costs of the same size.
            bool negativo = total < 0;
            foreach (LinhaAnaliticaVoz linha in linhas)
            {
                LinhaAnaliticaVoz copia = linha.Clonar();
                copia.Custo = negativo ? -(linha.NumAlunos * porAluno) : linha.NumAlunos * porAluno;
                repartidas.Add(copia);
            }
            decimal somado = 0;
            foreach (LinhaAnaliticaVoz linha in repartidas)
            {
                linha.Custo = UtilService.Arredonda(linha.Custo, 2);
                somado += (decimal)linha.Custo;
            }
            // Example, assuming two-place rounding: 100 over three lines of one pupil gives 33.33
            // each and a sum of 99.99, so falta is 0.01 and the first of the smallest lines
            // becomes 33.34.
            decimal falta = (decimal)total - somado;
            // Only one line is adjusted, and on ties the first line in order wins. When the sum is
            // too large, the line with the largest cost takes the negative leftover.
            if (falta < 0)
            {
                decimal maior = repartidas.Max(x => (decimal)x.Custo);
                LinhaAnaliticaVoz primeira = repartidas.First(x => (decimal)x.Custo == maior);
                primeira.Custo = UtilService.Arredonda(primeira.Custo + (double)falta, 2);
            }
            else if (falta > 0)
            {
                // When the sum is too small, the first line with the smallest cost takes the
                // positive leftover.
                decimal menor = repartidas.Min(x => (decimal)x.Custo);
                LinhaAnaliticaVoz primeira = repartidas.First(x => (decimal)x.Custo == menor);
                primeira.Custo = UtilService.Arredonda(primeira.Custo + (double)falta, 2);
            }
            return repartidas;
        }

        // Os cinco ciclos de ensino da Atividade Principal (91), com o código da escola como nível 3
        // e um aluno cada.
        private static readonly string[] CodigosNivel2 = new string[] { "911", "912", "913", "914", "915" };
        /// <summary>
        /// Indexed in step with CodigosNivel2, so both arrays must keep the same length and order.
        /// </summary>
        private static readonly string[] NomesNivel2 = new string[] { "Pré-Escolar", "1º Ciclo", "2º Ciclo", "3º Ciclo", "Secundario" };

        public static List<LinhaAnaliticaVoz> PorDefeito(string codigoEscolaMisi)
        {
            return PorDefeito(codigoEscolaMisi, null);
        }

        public static List<LinhaAnaliticaVoz> PorDefeito(string codigoEscolaMisi, string nomeEscola)
        {
            // The codes are concatenated. For school code 123 and cycle 911 the levels are 911123,
            // 9111231 and 91112313, and ContaAnalitica takes the last one. A null school code
            // leaves only the cycle prefix.
            string codigo = codigoEscolaMisi ?? "";
            List<LinhaAnaliticaVoz> linhas = new List<LinhaAnaliticaVoz>();
            for (int i = 0; i < CodigosNivel2.Length; i++)
            {
                string ciclo = CodigosNivel2[i];
                LinhaAnaliticaVoz linha = new LinhaAnaliticaVoz
                {
                    CodNivel1 = "91",
                    Nivel1 = "Atividade Principal Ensino",
                    CodNivel2 = ciclo,
                    Nivel2 = NomesNivel2[i],
                    CodNivel3 = ciclo + codigo,
                    Nivel3 = nomeEscola ?? "",
                    CodNivel4 = ciclo + codigo + "1",
                    Nivel4 = "Funcionamento",
                    CodNivel5 = ciclo + codigo + "13",
                    Nivel5 = "Funcionamento",
                    ContaRefletida = "90113",
                    NumAlunos = 1,
                    TipoEnsino = ContabilidadeAnaliticaService.TipoEnsino.Todos
                };
                linha.ContaAnalitica = linha.CodNivel5;
                linhas.Add(linha);
            }
            return linhas;
        }

        /// <summary>
        /// O lançamento-tipo de um pedido: o texto dito, sigla ou nome, sem distinguir maiúsculas nem
        /// acentos. A sigla exacta ganha, depois o nome exacto, depois o texto contido em qualquer
        /// dos dois; quando não fica um só, o erro diz porquê.
        /// </summary>
        public static LancamentoTipoVoz Escolher(IEnumerable<LancamentoTipoVoz> tipos, string texto, List<string> erros)
        {
            string pedido = Normalizar(texto);
            if (pedido.Length == 0)
            {
                erros.Add("Diga o lançamento-tipo.");
                return null;
            }
            List<LancamentoTipoVoz> todos = (tipos ?? Enumerable.Empty<LancamentoTipoVoz>()).Where(t => t != null).ToList();
            // A tier moves on only when it finds nothing. Two exact code matches stop here and
            // become an ambiguity error instead of falling through to names.
            List<LancamentoTipoVoz> escolhidos = todos.Where(t => Normalizar(t.Sigla) == pedido).ToList();
            if (escolhidos.Count == 0)
            {
                escolhidos = todos.Where(t => Normalizar(t.Nome) == pedido).ToList();
            }
            if (escolhidos.Count == 0)
            {
                escolhidos = todos.Where(t => Normalizar(t.Sigla).Contains(pedido) || Normalizar(t.Nome).Contains(pedido)).ToList();
            }
            if (escolhidos.Count == 1)
            {
                return escolhidos[0];
            }
            if (escolhidos.Count == 0)
            {
                erros.Add("Não encontrei o lançamento-tipo " + (texto ?? "").Trim() + ".");
                return null;
            }
            // The message lists at most five candidates; with seven matches it ends with "; e mais
            // 2". The erros list must not be null whenever a message is added.
            erros.Add("Há vários lançamentos-tipo com " + (texto ?? "").Trim() + ": "
                + string.Join("; ", escolhidos.Take(5).Select(t => t.Sigla + " - " + t.Nome))
                + (escolhidos.Count > 5 ? "; e mais " + (escolhidos.Count - 5) : "") + ". Diga qual.");
            return null;
        }

        /// <summary>
        /// The text is trimmed, decomposed to FormD so that accented letters split into a base
        /// letter plus a combining mark, stripped of those marks, upper-cased invariantly, and has
        /// runs of spaces collapsed. For example, "  Pré  escolar " becomes "PRE ESCOLAR". Null
        /// counts as empty, and only the space character is collapsed.
        /// </summary>
        internal static string Normalizar(string texto)
        {
            string sem = (texto ?? "").Trim().Normalize(NormalizationForm.FormD);
            StringBuilder semAcentos = new StringBuilder();
            foreach (char c in sem)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    semAcentos.Append(c);
                }
            }
            return string.Join(" ", semAcentos.ToString().ToUpperInvariant().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
