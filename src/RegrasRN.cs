/*
 * Turns spoken requests and the lines of commitment relations into states, options, checks and
 * messages. Spoken text is stripped of accents and matched against key words to give an EstadoRN.
 * EstadoDe derives a relation's state from the flags of its nonzero lines, and Codigo turns either
 * kind of state into the short code that RegrasRNPorEstado.Filtrar compares against each item's
 * Estado. Opcoes and PerfilASE read profile names, and the validators return lists of Portuguese
 * messages that stay empty when nothing is wrong. Faltas adds up line totals by folio and
 * classification and compares each sum with an amount from a function the caller supplies.
 * RequisitantesVoz picks the requester by id, by part of a name, or through a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade
{
    public static class RegrasRN
    {
        public const int AnoMinimo = 2022;

        public const int Medida = 17;

        public const string AntesDe2022 =
            "Nesta versão a voz só trata relações de necessidades a partir de 2022.";

        /// <summary>
        /// Gives the short code stored in ItemRNEstado.Estado and matched by Filtrar; any value
        /// other than the three named states maps to "sem".
        /// </summary>
        public static string Codigo(EstadoRN e)
        {
            if (e == EstadoRN.Autorizada)
                return "autorizada";
            if (e == EstadoRN.Cabimentada)
                return "cabimentada";
            if (e == EstadoRN.Parcial)
                return "parcial";
            return "sem";
        }

        /// <summary>
        /// Gives the spoken form of a state, with the same fallback to "sem cabimento" as Codigo.
        /// </summary>
        public static string Nome(EstadoRN e)
        {
            if (e == EstadoRN.Autorizada) return "cabimentada e autorizada";
            if (e == EstadoRN.Cabimentada) return "só cabimentada";
            if (e == EstadoRN.Parcial) return "parcialmente cabimentada";
            return "sem cabimento";
        }

        /// <summary>
        /// Order matters here: the "sem cabimento" test runs before any "autoriz" test, so "sem
        /// cabimento" wins even when authorisation is also mentioned. Text is accent-free by now,
        /// so "não" arrives as "nao". Empty or unrecognised text gives null.
        /// </summary>
        public static EstadoRN? Ler(string texto)
        {
            string t = SemAcentos(texto ?? "").Trim().ToLowerInvariant();
            if (t == "") return null;

            // «sem cabimento» é que distingue de «sem autorização».
            if (t.Contains("sem cabiment") || t.Contains("nao cabiment") || (t.StartsWith("sem") && !t.Contains("autoriz")))
                return EstadoRN.SemCabimento;

            // Negated authorisation is only accepted together with a mention of cabimento; "sem
            // autorização" alone gives null rather than a guess.
            if (t.Contains("sem autoriz") || t.Contains("nao autoriz"))
            {
                // Sem autorização e com cabimento — essa diz-se «cabimentada».
                return t.Contains("cabiment") ? (EstadoRN?)EstadoRN.Cabimentada : null;
            }

            if (t.Contains("autoriz")) return EstadoRN.Autorizada;
            if (t.Contains("cabiment")) return EstadoRN.Cabimentada;
            return null;
        }

        /// <summary>
        /// A nonzero measure is used as given. For zero, the suffix of the first line's folio
        /// decides: for example "X096" gives 96, and no known suffix gives Medida.
        /// </summary>
        public static int MedidaEfetiva(int medida, string ffPrimeiraLinha)
        {
            if (medida != 0) return medida;

            string ultimo = (ffPrimeiraLinha ?? "").Trim();
            if (ultimo.EndsWith("095")) return 95;
            if (ultimo.EndsWith("096")) return 96;
            if (ultimo.EndsWith("102")) return 102;

            return Medida;
        }

        /// <summary>
        /// Uma linha de total zero não conta nem no cabimentado nem no autorizado.
        /// </summary>
        public static EstadoRN EstadoDe(IEnumerable<LinhaRNVoz> linhas)
        {
            // Zero-total lines are dropped first. With no real lines, All is true on the empty
            // list, so the result is SemCabimento.
            var reais = (linhas ?? Enumerable.Empty<LinhaRNVoz>()).Where(l => l.Total != 0).ToList();

            if (reais.All(l => !l.Cabimentada && !l.Autorizada)) return EstadoRN.SemCabimento;
            // A line marked autorizada counts here even if its cabimentada flag is false. A mix
            // such as one authorised line and one line with only cabimento falls through to
            // Parcial.
            if (reais.All(l => l.Autorizada)) return EstadoRN.Autorizada;
            if (reais.All(l => l.Cabimentada && !l.Autorizada)) return EstadoRN.Cabimentada;
            return EstadoRN.Parcial;
        }

        /// <summary>
        /// Se o estado de uma linha precisa de mudar, dado o estado final que se quer.
        /// Uma necessidade de totais zero não conta nem mais nem menos.
        /// </summary>
        public static bool PrecisaMudar(double total, bool cabimentada, bool autorizada, EstadoRN novo)
        {
            // A zero-total line never needs changing, matching how EstadoDe ignores such lines.
            if (total == 0) return false;

            if (novo == EstadoRN.Autorizada)
                return !(autorizada && cabimentada);

            // Any target other than Autorizada only needs cabimento, so an already cabimentada
            // line is left alone even when authorised.
            return !cabimentada;
        }

        /// <summary>
        /// Each result starts with SemCabimento, then adds Cabimentada and Autorizada as rights
        /// allow. For example, "contabilidade" with autocab false gives SemCabimento and
        /// Cabimentada.
        /// </summary>
        public static List<EstadoRN> Opcoes(IEnumerable<string> perfis, bool inovar, bool autocab)
        {
            bool escritorio, autoriza;

            // Inovar overrides every profile and grants both rights.
            if (inovar)
            {
                escritorio = true;
                autoriza = true;
            }
            else if ((perfis ?? Enumerable.Empty<string>()).Select(x => (x ?? "").Trim().ToUpperInvariant())
                        .Any(x => x.StartsWith("REQUISITANTE")))
            {
                escritorio = false;
                autoriza = false;
            }
            else
            {
                var perfil = (perfis ?? Enumerable.Empty<string>())
                    .Select(x => (x ?? "").Trim().ToUpperInvariant()).ToList();

                if (perfil.Contains("CONTABILIDADE") || perfil.Contains("CONTABILIDADE ASE"))
                {
                    escritorio = true;
                    autoriza = autocab;
                }
                else if (perfil.Contains("SUPERVISOR"))
                {
                    escritorio = true;
                    autoriza = true;
                }
                else
                {
                    // Profiles with no matching name fall back to autocab for both rights.
                    escritorio = autocab;
                    autoriza = autocab;
                }
            }

            var opcoes = new List<EstadoRN> { EstadoRN.SemCabimento };
            if (escritorio) opcoes.Add(EstadoRN.Cabimentada);
            if (escritorio && autoriza) opcoes.Add(EstadoRN.Autorizada);

            return opcoes;
        }

        /// <summary>
        /// Names are compared exactly after trimming and upper-casing, so only these six values
        /// match. Inovar always gives false.
        /// </summary>
        public static bool PerfilASE(IEnumerable<string> perfis, bool inovar)
        {
            if (inovar) return false;

            return (perfis ?? Enumerable.Empty<string>())
                .Select(x => (x ?? "").Trim().ToUpperInvariant())
                .Any(x => x == "CONTABILIDADE ASE"
                       || x == "REQUISITANTE-AED"
                       || x == "REQUISITANTE-BUFETE"
                       || x == "REQUISITANTE-LEITE ESCOLAR"
                       || x == "REQUISITANTE-PAPELARIA"
                       || x == "REQUISITANTE-REFEITÓRIO");
        }

        /// <summary>
        /// The rate is a fraction applied to the unit price before multiplying by quantity: 2 × (10
        /// + 10 × 0.23) = 24.6, rounded to 2 places.
        /// </summary>
        public static double TotalLinha(double quantidade, double precoUnitario, double taxaIva)
        {
            return UtilService.Arredonda(quantidade * (precoUnitario + (precoUnitario * taxaIva)), 2);
        }

        /// <summary>
        /// Both problems can be reported for the same line.
        /// </summary>
        public static List<string> ValidarLinha(LinhaRNVoz l)
        {
            var faltas = new List<string>();

            if (l.Quantidade == 0)
                faltas.Add("Quantidade inválida (" + l.Produto + ").");

            // Rounding to 3 places changes a price only if it has more decimals, for example
            // 1.2345. The zero-price message is only given when the decimals are acceptable.
            if (Math.Round(l.PrecoUnitario, 3) != l.PrecoUnitario)
                faltas.Add("Só são permitidas 3 casas decimais no valor unitário (" + l.Produto + ").");
            else if (l.PrecoUnitario == 0)
                faltas.Add("Indique o preço de " + l.Produto + ": não há preço anterior.");

            return faltas;
        }

        /// <summary>
        /// Uma data tem de cair no ano civil e num mês por bloquear.
        /// </summary>
        public static List<string> ValidarData(string rotulo, DateTime data, int anoCivil, ICollection<int> mesesBloqueados)
        {
            var faltas = new List<string>();
            // The year check comes first. The blocked-month check runs only for dates inside the
            // calendar year, and a null month collection skips it.
            if (data.Year != anoCivil)
                faltas.Add(rotulo + " inválida");
            else if (mesesBloqueados != null && mesesBloqueados.Contains(data.Month))
                faltas.Add(rotulo + " inválida (mês bloqueado)");
            return faltas;
        }

        /// <summary>
        /// A folio is refused if inactive, if it ends in 019, if it equals ff119, or if it ends in
        /// one of the three suffixes that MedidaEfetiva recognises.
        /// </summary>
        public static bool FolioServe(bool ativo, string ff, string ff119)
        {
            string a = (ff ?? "").Trim();
            if (!ativo || a.EndsWith("019")) return false;

            if (a == (ff119 ?? "").Trim()) return false;
            if (a.EndsWith("095") || a.EndsWith("096") || a.EndsWith("102")) return false;

            return true;
        }

        public static List<FaltaOrcamentoRN> Faltas(IEnumerable<LinhaRNVoz> linhas, Func<int, int, double> disponivel)
        {
            var faltas = new List<FaltaOrcamentoRN>();

            // Lines with zero total or without a positive folio and classification id are left
            // out. The key joins both ids, so each pair is summed once.
            var grupos = linhas.Where(l => l.Total != 0 && l.IdFolio > 0 && l.IdClassificacao > 0)
                               .GroupBy(l => l.IdFolio + "|" + l.IdClassificacao);

            foreach (var grupo in grupos)
            {
                var primeira = grupo.First();
                double necessario = UtilService.Arredonda(grupo.Sum(l => l.Total), 2);
                // The availability function is called once per pair. Folio and rubric names are
                // taken from the first line of the group.
                double disponiv = disponivel(primeira.IdFolio, primeira.IdClassificacao);

                // Equal amounts are enough. For example, 60 + 50 needed against 80 available
                // reports 30 missing.
                if (disponiv >= necessario) continue;

                faltas.Add(new FaltaOrcamentoRN
                {
                    IdFolio = primeira.IdFolio,
                    IdClassificacao = primeira.IdClassificacao,
                    Folio = primeira.Folio,
                    Rubrica = primeira.Rubrica,
                    Necessario = necessario,
                    Disponivel = UtilService.Arredonda(disponiv, 2),
                    Falta = UtilService.Arredonda(necessario - disponiv, 2)
                });
            }

            return faltas;
        }

        public static string Mensagem(FaltaOrcamentoRN f)
        {
            return "Faltam " + Euros(f.Falta) + " no fólio " + f.Folio
                 + ", rubrica " + f.Rubrica
                 + " (disponível " + Euros(f.Disponivel) + ").";
        }

        /// <summary>
        /// Débito e crédito arredondam a 2 casas antes de comparar.
        /// </summary>
        public static List<string> ValidarTotaisPOC(double debito, double credito, double saldo024, double totalAutorizado)
        {
            var faltas = new List<string>();

            // Both checks run independently, so both messages may be returned.
            if (UtilService.Arredonda(debito, 2) != UtilService.Arredonda(credito, 2))
                faltas.Add("O Total Débito é diferente do Total Crédito");

            if (UtilService.Arredonda(saldo024, 2) != UtilService.Arredonda(totalAutorizado, 2))
                faltas.Add("O valor da relação é diferente do valor POC");

            return faltas;
        }

        /// <summary>
        /// Builds the message for a relation number that is already taken, quoting the last number
        /// used.
        /// </summary>
        public static string NumeroOcupado(int numero, int ultimo)
        {
            return "Já existe a Relação nº " + numero + ". O último nº usado foi o " + ultimo + ".";
        }

        /// <summary>
        /// Two decimals with pt-PT separators, followed by the euro sign.
        /// </summary>
        private static string Euros(double v) { return v.ToString("#,##0.00", Pt) + " €"; }

        /// <summary>
        /// Invariant culture keeps the dashes literal. This year-first form is for voice, while
        /// DataEcra gives the day-first form for the screen.
        /// </summary>
        public static string DataVoz(DateTime d)
        {
            return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A data de cabimento por defeito: hoje, desde que caia no ano civil; senão o 1 de janeiro desse ano.
        /// </summary>
        public static DateTime DataCabimentoPorDefeito(DateTime hoje, int anoCivil)
        {
            // Inside the calendar year, the time part is dropped. Otherwise the date is 1 January
            // of the calendar year, whether today falls before or after it.
            return hoje.Year == anoCivil ? hoje.Date : new DateTime(anoCivil, 1, 1);
        }

        public static string DataEcra(DateTime d)
        {
            return d.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
        }

        private static readonly CultureInfo Pt = new CultureInfo("pt-PT");

        /// <summary>
        /// FormD splits each accented letter into a base letter plus combining marks. Dropping the
        /// marks and recomposing turns "autorização" into "autorizacao".
        /// </summary>
        private static string SemAcentos(string texto)
        {
            var sb = new StringBuilder();
            foreach (char ch in texto.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    sb.Append(ch);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }

    public static class RegrasRNPorEstado
    {
        /// <summary>
        /// Number of items per page passed to Paginar by Pagina.
        /// </summary>
        public const int TamanhoPagina = 5;

        /// <summary>
        /// Prompts for exactly the two phrases that Ler below accepts.
        /// </summary>
        public const string DigaEstado = "Diga por cabimentar ou por autorizar.";

        public const string VariosFornecedores = "vários fornecedores";

        /// <summary>
        /// "por autorizar" means relations that already have cabimento, so it maps to Cabimentada.
        /// Anything else gives null.
        /// </summary>
        public static EstadoRN? Ler(string estado)
        {
            string t = Normalizar(estado);

            if (t == "por cabimentar") return EstadoRN.SemCabimento;
            if (t == "por autorizar") return EstadoRN.Cabimentada;
            return null;
        }

        public static string CodigoDasLinhas(IEnumerable<LinhaRNVoz> linhas)
        {
            return RegrasRN.Codigo(RegrasRN.EstadoDe(linhas));
        }

        /// <summary>
        /// As que têm aquele estado, em ordem de nº.
        /// </summary>
        public static List<ItemRNEstado> Filtrar(IEnumerable<ItemRNEstado> todos, EstadoRN estado)
        {
            string codigo = RegrasRN.Codigo(estado);

            return (todos ?? Enumerable.Empty<ItemRNEstado>())
                .Where(i => i.Estado == codigo)
                .OrderBy(i => i.Numero)
                .ToList();
        }

        public static PaginaRNEstado Pagina(IList<ItemRNEstado> itens, int pagina)
        {
            var lista = itens ?? new List<ItemRNEstado>();

            int p;
            int total;
            // The requested page and the page count come back from Paginar through the out values
            // p and total. Total is the full item count, not the count on this page.
            var visiveis = EscolhaLinhasCompromisso.Paginar(lista, pagina, TamanhoPagina, out p, out total);

            return new PaginaRNEstado { Itens = visiveis, Pagina = p, TotalPaginas = total, Total = lista.Count };
        }

        /// <summary>
        /// Blank names are ignored, and case differences do not count as distinct. No names gives
        /// "", one name gives that name, and two or more give VariosFornecedores.
        /// </summary>
        public static string Fornecedor(IEnumerable<string> nomes)
        {
            var distintos = (nomes ?? Enumerable.Empty<string>())
                .Select(n => (n ?? "").Trim())
                .Where(n => n.Length > 0)
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            if (distintos.Count == 0) return "";
            if (distintos.Count == 1) return distintos[0];
            return VariosFornecedores;
        }

        private static string Normalizar(string texto)
        {
            // Hyphens become spaces and the split then collapses repeated spaces, so
            // "Por-Cabimentar " becomes "por cabimentar".
            string t = (texto ?? "").Trim().ToLowerInvariant().Replace('-', ' ');

            var sb = new StringBuilder();
            foreach (char ch in t.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    sb.Append(ch);
            }

            return String.Join(" ", sb.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public static class RequisitantesVoz
    {
        public static List<ContabilidadeDAL.DALDTOs.DTORequisitante> Ativos(int idEscola)
        {
            // A null list from the service becomes empty. Only active requesters with no internal
            // code are kept.
            return (new TabelasService().GetListaRequisitantes(idEscola, false)
                    ?? new List<ContabilidadeDAL.DALDTOs.DTORequisitante>())
                .Where(r => String.IsNullOrEmpty(r._CodigoInterno)
                         && r.Requisitante_Ativo)
                             .ToList();
        }

        /// <summary>
        /// Lookup order is id, then name, then the default. Errors go into erros, and null is
        /// returned when nothing is chosen.
        /// </summary>
        public static ContabilidadeDAL.DALDTOs.DTORequisitante Resolver(
            List<ContabilidadeDAL.DALDTOs.DTORequisitante> lista, int id, string nome,
            Func<ContabilidadeDAL.DALDTOs.DTORequisitante> porDefeito, string prefixo, string naoEncontrado,
            List<string> erros)
        {
            ContabilidadeDAL.DALDTOs.DTORequisitante r;

            if (id > 0)
            {
                r = lista.FirstOrDefault(x => x.PK_Requisitante == id);
            }
            else if (!String.IsNullOrWhiteSpace(nome))
            {
                string n = nome.Trim();

                var porNome = lista
                    .Where(x => Comparacao.IndexOf(x.Nome_Requisitante ?? "", n, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
                    .ToList();

                // Ambiguity returns null at once, listing up to five candidates, without adding
                // the not-found message. The capital H is used when there is no prefix.
                if (porNome.Count > 1)
                {
                    erros.Add(prefixo + (prefixo.Length == 0 ? "Há" : "há") + " vários requisitantes com esse nome: "
                        + String.Join(", ", porNome.Take(5).Select(x => (x.Nome_Requisitante ?? "").Trim())) + ". Qual?");
                    return null;
                }

                r = porNome.FirstOrDefault();
            }
            else
            {
                // With no id, no name and no default, null is returned without any error.
                if (porDefeito == null)
                    return null;

                r = porDefeito();
            }

            // Up to five requesters are listed in alphabetical order as suggestions.
            if (r == null)
                erros.Add(naoEncontrado + " " + String.Join(", ", lista.OrderBy(x => x.Nome_Requisitante)
                    .Take(5).Select(x => (x.Nome_Requisitante ?? "").Trim())) + ".");

            return r;
        }

        private static readonly CompareInfo Comparacao = new CultureInfo("pt-PT").CompareInfo;
    }
}
