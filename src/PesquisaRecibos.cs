/*
 * Filters, sorts and pages an in-memory list of receipt summaries for a search. Validar checks the
 * filter's date and payment-form text. Filtrar applies each filled-in criterion and sorts newest
 * first. Paginar then cuts one page out of that sorted list and adds totals and the three most
 * frequent payee names over the whole filtered set. The methods are static and share only the
 * culture comparers below, and the service calls them in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade
{
    public static class PesquisaRecibos
    {
        /// <summary>
        /// Page size used when the request gives zero or less; sizes above TamanhoMaximo are cut
        /// down to it.
        /// </summary>
        public const int TamanhoPorDefeito = 5;
        public const int TamanhoMaximo = 20;
        private static readonly CultureInfo CulturaPt = new CultureInfo("pt-PT");
        /// <summary>
        /// Used with IgnoreNonSpace, so accents are ignored in name searches: "jose" finds "José".
        /// </summary>
        private static readonly CompareInfo Comparacao = CulturaPt.CompareInfo;
        private static readonly StringComparer OrdemNomes = StringComparer.Create(CulturaPt, true);

        /// <summary>
        /// Blank fields are not errors, only non-blank text that fails to parse; a null filter
        /// gives an empty list.
        /// </summary>
        public static List<string> Validar(FiltroRecibos filtro)
        {
            var erros = new List<string>();
            if (filtro == null) return erros;
            DateTime dummy;
            if (!string.IsNullOrWhiteSpace(filtro.DataDe) && !LerData(filtro.DataDe, out dummy))
                erros.Add("Data inicial inválida. Use o formato aaaa-mm-dd.");
            if (!string.IsNullOrWhiteSpace(filtro.DataAte) && !LerData(filtro.DataAte, out dummy))
                erros.Add("Data final inválida. Use o formato aaaa-mm-dd.");
            if (!string.IsNullOrWhiteSpace(filtro.Forma) &&
                !ValidadorRecibo.FormasValidas.Contains(filtro.Forma.Trim().ToUpperInvariant()))
                erros.Add("Forma de Pagamento inválida.");
            return erros;
        }

        /// <summary>
        /// Each criterion left blank or null is skipped, so an empty filter returns every receipt,
        /// sorted.
        /// </summary>
        public static List<ReciboResumo> Filtrar(IEnumerable<ReciboResumo> recibos, FiltroRecibos filtro)
        {
            IEnumerable<ReciboResumo> qs = recibos ?? Enumerable.Empty<ReciboResumo>();
            if (filtro != null)
            {
                string texto = (filtro.Texto ?? "").Trim();
                if (texto != "")
                {
                    // If the text minus spaces is all digits it is read as a NIF fragment: "123
                    // 456" matches any NIF containing "123456". Otherwise it is a case- and
                    // accent-insensitive substring of the name.
                    string semEspacos = texto.Replace(" ", "");
                    if (semEspacos.All(char.IsDigit))
                        qs = qs.Where(r => (r.Nif ?? "").Contains(semEspacos));
                    else
                        qs = qs.Where(r => Comparacao.IndexOf(r.Nome ?? "", texto,
                            CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0);
                }

                DateTime de;
                // Bounds are inclusive. A receipt whose Data does not parse is dropped whenever
                // either bound is set; an unparsable bound is ignored here, since Validar reports
                // it.
                if (LerData(filtro.DataDe, out de))
                    qs = qs.Where(r => TemDataEntre(r, de, DateTime.MaxValue));
                DateTime ate;
                if (LerData(filtro.DataAte, out ate))
                    qs = qs.Where(r => TemDataEntre(r, DateTime.MinValue, ate));

                if (filtro.ValorMin.HasValue) qs = qs.Where(r => r.Valor >= filtro.ValorMin.Value);
                if (filtro.ValorMax.HasValue) qs = qs.Where(r => r.Valor <= filtro.ValorMax.Value);

                if (!string.IsNullOrWhiteSpace(filtro.Forma))
                    qs = qs.Where(r => string.Equals(r.Forma ?? "", filtro.Forma.Trim(),
                        StringComparison.OrdinalIgnoreCase));

                if (!string.IsNullOrWhiteSpace(filtro.Numero))
                    qs = qs.Where(r => string.Equals((r.Numero ?? "").Trim(), filtro.Numero.Trim(),
                        StringComparison.OrdinalIgnoreCase));
            }
            // Data is yyyy-MM-dd, so descending ordinal text order is newest date first. On the
            // same date, numeric numbers sort high to low, then non-numeric ones (-1), then by
            // text: "10", "9", "A".
            return qs.OrderByDescending(r => r.Data ?? "", StringComparer.Ordinal)
                     .ThenByDescending(r => NumeroParaOrdenar(r.Numero))
                     .ThenByDescending(r => r.Numero ?? "", StringComparer.Ordinal)
                     .ToList();
        }

        /// <summary>
        /// Clamps the inputs: size 0 becomes 5, size 50 becomes 20, page 0 becomes 1.
        /// </summary>
        public static PaginaRecibos Paginar(List<ReciboResumo> filtrados, int pagina, int tamanho)
        {
            if (tamanho <= 0) tamanho = TamanhoPorDefeito;
            if (tamanho > TamanhoMaximo) tamanho = TamanhoMaximo;
            if (pagina < 1) pagina = 1;

            int total = filtrados.Count;
            // Ceiling division: 11 receipts at size 5 give 3 pages; 0 receipts give 0 pages.
            int paginas = total == 0 ? 0 : (total + tamanho - 1) / tamanho;

            // Counted over all filtered receipts, not the page. Names are grouped trimmed and
            // case-insensitively, shown with the first spelling met, and ties in count are ordered
            // by Portuguese name order.
            var entidades = filtrados
                .Where(r => !string.IsNullOrWhiteSpace(r.Nome))
                .GroupBy(r => r.Nome.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => new EntidadeContagem { Nome = g.First().Nome.Trim(), Quantidade = g.Count() })
                .OrderByDescending(e => e.Quantidade)
                .ThenBy(e => e.Nome, OrdemNomes)
                .Take(3)
                .ToList();

            return new PaginaRecibos
            {
                Total = total,
                SomaValores = UtilService.Arredonda(filtrados.Sum(r => r.Valor), 2),
                Pagina = pagina,
                TotalPaginas = paginas,
                Tamanho = tamanho,
                Itens = pagina > paginas ? new List<ReciboResumo>()
                    : filtrados.Skip((pagina - 1) * tamanho).Take(tamanho).ToList(),
                Entidades = entidades
            };
        }

        /// <summary>
        /// Only the exact yyyy-MM-dd form parses, so a single-digit month or day fails; on failure
        /// data is MinValue.
        /// </summary>
        private static bool LerData(string texto, out DateTime data)
        {
            data = DateTime.MinValue;
            return !string.IsNullOrWhiteSpace(texto) && DateTime.TryParseExact(texto.Trim(), "yyyy-MM-dd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out data);
        }

        private static bool TemDataEntre(ReciboResumo r, DateTime de, DateTime ate)
        {
            DateTime dr;
            return LerData(r.Data, out dr) && dr >= de && dr <= ate;
        }

        /// <summary>
        /// NumberStyles.None accepts digits only, with no sign or inner spaces; anything else, or a
        /// value too big for long, gives -1.
        /// </summary>
        private static long NumeroParaOrdenar(string numero)
        {
            long n;
            return long.TryParse((numero ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out n) ? n : -1L;
        }
    }
}
