/*
 * Holds the shared checks and text for voice changes to a budget line, with no user interface.
 * Each validator returns an empty list when its input passes. Otherwise the list holds the message
 * of the first check that fails, so callers can gather results with AddRange. Date handling runs
 * in two steps: DataPorDefeito gives the fallback that LerData returns for blank text, and
 * ValidarData then checks that date's year and locked months. PerguntaSubstituirOuAcrescentar and
 * Euros build user-facing text, and FormatoEuros is read only by Euros.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Validações comuns ao orçamento inicial e ao reforço orçamental, sem interface gráfica.
    /// </summary>
    public static class ValidadorOrcamento
    {
        public const string DataInvalida = "Data inválida. Use o formato aaaa-mm-dd.";
        public const string AnoDiferente = "O Ano indicado é diferente do ano económico";
        public const string MesBloqueado = "Mês bloqueado";
        public const string ValorInvalido = "Valor Inválido. Indique um valor positivo";
        public const string InicialBloqueado =
            "O orçamento inicial não pode ser alterado: há uma proposta de orçamento importada neste ano.";
        public const string AbaixoDosCabimentos =
            "O valor orçamentado não pode ser inferior aos cabimentos já efetuados.";
        public const string Saldo024Negativo = "O orçamento disponível (saldo da conta 024) não pode ficar negativo.";

        /// <summary>
        /// Comma as decimal separator and space for thousands; with the format in Euros, 1234567.5
        /// becomes "1 234 567,50".
        /// </summary>
        static readonly System.Globalization.NumberFormatInfo FormatoEuros = new System.Globalization.NumberFormatInfo
        {
            NumberDecimalSeparator = ",",
            NumberGroupSeparator = " "
        };

        /// <summary>Confronto numérico ou, na falta dele, textual. Vazios nunca coincidem — nem entre si.</summary>
        public static bool MesmoNumero(string a, string b)
        {
            // Null counts as empty, and trimming makes " 12" match "12".
            a = (a ?? "").Trim();
            b = (b ?? "").Trim();
            // Two blanks return false, so a missing number never matches another missing number.
            if (a == "" || b == "") return false;
            long na, nb;
            // When both sides parse as long, "007" equals "7". When either side is not a whole
            // number, the texts are compared ordinally and case-insensitively, so "A1" matches
            // "a1".
            if (long.TryParse(a, out na) && long.TryParse(b, out nb)) return na == nb;
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Data por defeito: o último dia do ano económico, ou hoje se estiver dentro dele.</summary>
        public static DateTime DataPorDefeito(DateTime hoje, int anoCivil)
        {
            // When today falls in any other year, earlier or later, the default is 31 December of
            // anoCivil. Otherwise it is today with the time dropped.
            return hoje.Year != anoCivil ? new DateTime(anoCivil, 12, 31) : hoje.Date;
        }

        /// <summary>Lê uma data aaaa-mm-dd ditada; vazio devolve o valor por defeito.</summary>
        public static DateTime? LerData(string texto, DateTime porDefeito)
        {
            // Only blank or whitespace text falls back to the default.
            if (string.IsNullOrWhiteSpace(texto)) return porDefeito;
            DateTime d;
            // Text of any other shape, or an impossible day such as month 13, gives null rather
            // than the default.
            return DateTime.TryParseExact(texto.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                   DateTimeStyles.None, out d)
                ? d
                : null;
        }

        /// <summary>Validação da data: ano económico e meses bloqueados.</summary>
        public static List<string> ValidarData(DateTime data, int anoCivil, IEnumerable<int> mesesBloqueados)
        {
            // The year check short-circuits, so a date in another year never also reports a locked
            // month. A null list of locked months means none are locked.
            if (data.Year != anoCivil) return new List<string> { AnoDiferente };
            if (mesesBloqueados != null && mesesBloqueados.Contains(data.Month)) return new List<string> { MesBloqueado };
            return new List<string>();
        }

        public static List<string> ValidarValor(double valor)
        {
            // NaN and infinities are rejected before Arredonda sees them. Negatives, zero and
            // amounts that come out as zero at two places, such as 0.004, are rejected too.
            if (double.IsNaN(valor) || double.IsInfinity(valor) || UtilService.Arredonda(valor, 2) <= 0)
                return new List<string> { ValorInvalido };
            return new List<string>();
        }

        /// <summary>
        /// Quando a rubrica já tem orçamento inicial e não foi indicado se se acrescenta
        /// (true = acrescentar, false = substituir), devolve a pergunta a colocar.
        /// </summary>
        /// <returns>A pergunta a colocar, ou <c>null</c> se a decisão já está tomada.</returns>
        public static string PerguntaSubstituirOuAcrescentar(double inicialAtual, bool? acrescentar)
        {
            // No question is needed when the caller already chose, or when the current initial
            // amount is zero at two places and there is nothing to replace.
            if (acrescentar.HasValue || UtilService.Arredonda(inicialAtual, 2) == 0) return null;
            return "A rubrica já tem orçamento inicial de " + Euros(inicialAtual) +
                   ". Quer substituir ou acrescentar?";
        }

        /// <summary>
        /// Validações da gravação: contas POC inválidas, valor junto dos cabimentos,
        /// saldo 021 e saldo da conta 024.
        /// </summary>
        public static List<string> ValidarGravacao(IEnumerable<string> contasInvalidas,
            double valorOrcamentado, double cabimentos, IEnumerable<string> errosSaldo021, double saldo024)
        {
            // Null inputs count as empty lists.
            List<string> contas = (contasInvalidas ?? Enumerable.Empty<string>()).ToList();
            if (contas.Count > 0) return new List<string> { "Contas Inválidas: " + string.Join(", ", contas) };
            // The checks run in a fixed order: accounts, then value against commitments, then the
            // 021 errors, then the 024 balance. Only the first failing group is returned. The
            // commitments are passed through Arredonda at two places, and valorOrcamentado is
            // compared as given.
            if (valorOrcamentado < UtilService.Arredonda(cabimentos, 2))
                return new List<string> { AbaixoDosCabimentos };
            List<string> erros = (errosSaldo021 ?? Enumerable.Empty<string>()).ToList();
            // The 021 messages are returned whole, so this step can yield several errors.
            if (erros.Count > 0) return erros;
            if (saldo024 < 0) return new List<string> { Saldo024Negativo };
            return new List<string>();
        }

        /// <summary>
        /// Formatação de valores 0,00 €: duas casas decimais e espaço como separador de milhares.
        /// </summary>
        public static string Euros(double valor)
        {
            // A negative value keeps its sign, so -50 gives "-50,00 €".
            return valor.ToString("#,##0.00", FormatoEuros) + " €";
        }
    }
}
