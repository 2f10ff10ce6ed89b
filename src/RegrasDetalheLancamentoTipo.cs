/*
 * Builds the voice-ready detail of a posting type from in-memory class 6 analytic lines. Montar
 * computes each line's share of the student total with Percentagens first, then pairs each share
 * by index with its line. Each line's description comes from Descricao, the school year from the
 * RDF date, and ignored entries are copied as given.
 */
using System.Collections.Generic;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Regras da página de validação do detalhe do tipo de lançamento (RDF).
    /// Sem dependências de rede nem de Base de Dados: as linhas analíticas da classe 6 chegam como dados em memória.
    /// </summary>
    public static class RegrasDetalheLancamentoTipo
    {
        /// <summary>
        /// Percentagens por número de alunos: n / total a 100% com 1 casa decimal
        /// (arredondamento a meio para longe de zero). Com total 0, todas ficam a 0.
        /// </summary>
        public static List<double> Percentagens(IList<int> numAlunos)
        {
            var resultado = new List<double>();
            // A null or empty list gives an empty result, so the result always has the same count
            // as the input.
            if (numAlunos == null || numAlunos.Count == 0) return resultado;
            var total = numAlunos.Sum();
            foreach (var n in numAlunos)
                resultado.Add(total == 0 ? 0 : System.Math.Round(n * 100.0 / total, 1, System.MidpointRounding.AwayFromZero));
            return resultado;
        }

        /// <summary>
        /// Descrição de cada analítica = "nivel 2, nivel 5". Sem níveis, a descrição fica a conta.
        /// Não se repete o nível 2 quando o nível 5 é igual.
        /// </summary>
        public static string Descricao(string nivel2, string nivel5, string conta)
        {
            var n2 = (nivel2 ?? "").Trim();
            var n5 = (nivel5 ?? "").Trim();
            if (n2.Length == 0 && n5.Length == 0) return (conta ?? "").Trim();
            if (n2.Length == 0) return n5;
            // The comparison uses the current culture and ignores case, so "Pré-escolar" and
            // "PRÉ-ESCOLAR" produce just "Pré-escolar".
            if (n5.Length == 0 || string.Equals(n2, n5, System.StringComparison.CurrentCultureIgnoreCase)) return n2;
            return n2 + ", " + n5;
        }

        /// <summary>Ano letivo onde cai a data: de setembro em diante é o ano do mês; até agosto é o ano anterior ("2025/2026").</summary>
        public static string AnoLetivoTexto(System.DateTime data)
        {
            // Example: 15/09/2025 and 10/03/2026 both give "2025/2026", while 31/08/2025 gives
            // "2024/2025".
            var anoInicio = data.Month >= 9 ? data.Year : data.Year - 1;
            return anoInicio.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/" + (anoInicio + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Detalhe pronto a dizer: cada linha fica com o seu número de alunos e percentagem
        /// (as percentagens calculam-se antes de montar as linhas).
        /// </summary>
        public static LancamentoTipoDetalhe Montar(int id, string sigla, string nome, System.DateTime dataRDF, IList<LinhaAnaliticaVoz> linhas, IList<string> ignoradas)
        {
            var analiticas = linhas ?? new List<LinhaAnaliticaVoz>();
            // Percentages are computed over the whole list before the loop, so percentagens[i]
            // belongs to analiticas[i].
            var percentagens = Percentagens(analiticas.Select(l => l.NumAlunos).ToList());
            var detalhe = new LancamentoTipoDetalhe { Id = id, Sigla = (sigla ?? "").Trim(), Nome = (nome ?? "").Trim(), AnoLetivo = AnoLetivoTexto(dataRDF) };
            for (var i = 0; i < analiticas.Count; i++)
            {
                var linha = analiticas[i];
                detalhe.Linhas.Add(new LinhaLancamentoTipoDetalhe
                {
                    Conta = (linha.CodNivel5 ?? "").Trim(),
                    Descricao = Descricao(linha.Nivel2, linha.Nivel5, linha.CodNivel5),
                    NumAlunos = linha.NumAlunos,
                    Percentagem = percentagens[i]
                });
            }
            // A null ignoradas leaves the Ignoradas list as built, and otherwise its entries are
            // added in order.
            if (ignoradas != null) detalhe.Ignoradas.AddRange(ignoradas);
            return detalhe;
        }
    }
}
