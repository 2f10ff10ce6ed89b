/*
 * Names a budget line as the text that is spoken, and finds lines from a code the user said. Texto
 * builds the code from the classification parts, with one rule set from 2023 on and another
 * before. Filtrar normalises the request and each code, and prefers equality over a prefix match.
 * Visivel decides which lines are listed at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>O orçamentado, o cabimentado e o disponível de uma rubrica num fólio.</summary>
    public class RubricaOrcamento
    {
        public int IdLinha { get; set; }
        public int Folio { get; set; }
        public string DescricaoFolio { get; set; }
        public string Rubrica { get; set; }
        public string Descricao { get; set; }
        public double Orcamentado { get; set; }
        public double Cabimentado { get; set; }
        public double Disponivel { get; set; }
    }

    /// <summary>O texto com que se nomeia uma rubrica e a procura de uma rubrica pelo código
    /// que o utilizador disse.</summary>
    public static class RubricaVoz
    {
        /// <summary>
        /// Null parts count as empty strings. From 2023 on, the classification is cut to its first
        /// 8 characters, then the alínea and subalínea are appended.
        /// </summary>
        public static string Texto(string classificacao, string alinea, string subAlinea, int ano, string descricao)
        {
            var classif = classificacao ?? "";
            var al = alinea ?? "";
            var subAl = subAlinea ?? "";
            var desc = descricao ?? "";

            if (ano >= 2023)
                return (classif.Length > 8 ? classif.Substring(0, 8) : classif) + al + subAl;

            var texto = classif;
            // Before 2023, a description containing "Parque Escolar" adds " D0". A subalínea is
            // appended only if an alínea exists and the subalínea is not "00".
            if (desc.Contains("Parque Escolar"))
                texto += " D0";
            if (al.Trim() != "" && subAl != "00")
                texto = texto + " " + subAl;
            // For these two classifications, with a non-empty alínea other than "00", the text is
            // rebuilt from the classification plus the alínea's last character. This drops the
            // additions made above.
            if ((classif == "04.05.01B" || classif == "02.01.20M") && al.Trim() != "" && al != "00")
                texto = classif + al.Substring(al.Length - 1);
            return texto;
        }

        /// <summary>
        /// Removes dots, spaces and hyphens and converts to upper case, so "02.01 20-a" becomes
        /// "020120A". Null gives "".
        /// </summary>
        public static string Normalizar(string texto)
            => new string((texto ?? "").Where(c => c != '.' && c != ' ' && c != '-').ToArray())
                   .ToUpperInvariant();

        /// <summary>O que o professor nomeou: primeiro a igualdade depois o que liga no início.</summary>
        public static List<T> Filtrar<T>(IEnumerable<T> itens, string pedido, Func<T, string> codigo)
        {
            // A request that is empty after normalising matches nothing instead of everything.
            var p = Normalizar(pedido);
            if (p == "") return new List<T>();
            var todos = (itens ?? Enumerable.Empty<T>()).ToList();
            // Trailing zeros are ignored for equality: "020100" and "0201" both reduce to "0201"
            // and match. The prefix search runs only when no line is equal, and it compares
            // ordinally.
            var iguais = todos.Where(i => Normalizar(codigo(i)).TrimEnd('0') == p.TrimEnd('0')).ToList();
            return iguais.Count > 0 ? iguais : todos.Where(i => Normalizar(codigo(i)).StartsWith(p, StringComparison.Ordinal)).ToList();
        }

        /// <summary>
        /// A line is visible if it has a non-zero budget, or if the first two characters of its
        /// classification (the whole value when it is shorter) are among the sheet's chapters. For
        /// example, "02.01.20" checks "02".
        /// </summary>
        public static bool Visivel(string classificacao, double valorOrcamentado, ICollection<string> capitulosDoFolio)
        {
            var classif = classificacao ?? "";
            return valorOrcamentado != 0
                || capitulosDoFolio.Contains(classif.Length > 2 ? classif.Substring(0, 2) : classif);
        }
    }
}
