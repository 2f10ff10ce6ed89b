/*
 * Static rules for the simplified purchase commitment, with no database access of their own. They
 * check a single record, match a dictated description to an existing product while ignoring extra
 * spaces, accents and case, and group records by folio and classification to find budget
 * shortfalls. They also check that a save request carries everything validation fills in and word
 * the messages for a save that fails partway. Budget figures reach Faltas only through the
 * delegate the caller passes in. PedidoGravacaoIncompleto runs its checks in order and leaves the
 * RDF checks in RdfIncompleto for last, so they only run once the numbers, dates and per-record
 * folio and classification are present.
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
    /// Compromisso simplificado — as regras em si, sem quem as chame.
    /// </summary>
    public static class RegrasSimplificado
    {
        public const string SemAse = "O compromisso simplificado só existe nas escolas com o Inovar ASE. Posso criar o compromisso a partir de uma RN autorizada.";

        public const string SemRegistos = "Diga pelo menos um registo (descrição e valor).";

        /// <summary>Barreira do mês da Requisição.</summary>
        public const string MesRequisicaoBloqueado = "Não foi possível gravar devido ao mês respetivo (Requisição) estar bloqueado.";

        /// <summary>Falha dentro de um registo, sem mensagem concreta.</summary>
        public const string ErroGenericoGravacao = "ocorreu um erro ao gravar";

        /// <summary>
        /// Most incomplete-request checks share this one message; only an RDF with no number gets a
        /// different text.
        /// </summary>
        private const string PorValidar = "Pedido de gravação incompleto: valide primeiro.";

        /// <summary>O valor arredondado a 2 casas, como o ecrã o mostra.</summary>
        public static double ValorDoEcra(double valor)
        {
            // Rounds to 2 decimal places through UtilService.Arredonda, the same helper Faltas
            // uses for its totals.
            return UtilService.Arredonda(valor, 2);
        }

        /// <summary>Valida um registo do compromisso. Lista vazia = válido.</summary>
        public static List<string> ValidarRegisto(int n, string descricao, double valor)
        {
            // Errors are collected rather than returned at the first one, so a record can report
            // both problems at once: n = 2 with a blank description and a value of 0 gives two
            // messages, both starting "Registo 2:".
            var erros = new List<string>();
            if (string.IsNullOrWhiteSpace(descricao))
            {
                erros.Add("Registo " + n + ": indique a descrição.");
            }

            // Zero and negative values are both rejected.
            if (valor <= 0)
            {
                erros.Add("Registo " + n + ": o valor tem de ser superior a 0.");
            }

            return erros;
        }

        /// <summary>
        /// Reconhece se a descrição ditada é um produto já existente na escola — exato, ignorando
        /// espaços a mais, acentos e maiúsculas/minúsculas. Sem correspondência → 0, para criar um
        /// produto novo com esta descrição.
        /// </summary>
        /// <param name="descricao">Descrição ditada.</param>
        /// <param name="produtosEscola">IdProduto → Descricao.</param>
        /// <param name="nome">Recebe a descrição no formato certo — a do produto existente se houver correspondência.</param>
        /// <returns>IdProduto do produto existente, 0 para criar um novo.</returns>
        public static int ProdutoExistente(string descricao, IDictionary<int, string> produtosEscola, out string nome)
        {
            // nome is set before any early return, so the caller always gets at least the
            // collapsed dictated text, e.g. "  caneta   azul " becomes "caneta azul".
            nome = Colapsar(descricao);
            // A null dictionary or a blank description skips the search and returns 0, which means
            // a new product is created.
            if (produtosEscola == null || nome.Length == 0)
            {
                return 0;
            }

            // Both sides go through the same normalisation, so "Lápis  hb" matches a stored "LAPIS
            // HB". The first match in the dictionary's enumeration order wins, and a null stored
            // description never matches because the key here is never empty.
            string chave = Normalizar(nome);
            foreach (KeyValuePair<int, string> p in produtosEscola)
            {
                if (Normalizar(p.Value) == chave)
                {
                    nome = (p.Value ?? "").Trim(); // a descrição do produto que já existe
                    return p.Key;
                }
            }

            return 0;
        }

        private static string Colapsar(string texto)
        {
            // Splits only on space, tab, CR and LF, drops empty pieces and rejoins with single
            // spaces; null becomes "".
            return string.Join(" ", (texto ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static string Normalizar(string texto)
        {
            // FormD splits an accented letter into its base letter plus a combining mark, and
            // dropping the NonSpacingMark characters removes the accent: "ação" becomes "acao" and
            // then "ACAO" after the invariant upper-casing.
            string decomposto = Colapsar(texto).Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (char ch in decomposto)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString().ToUpperInvariant();
        }

        /// <param name="registos">Os registos do compromisso.</param>
        /// <param name="orcamentoECabimento">folio + código de classificação → (orçamento, cabimento).</param>
        /// <returns>
        /// Um item por pasta + código de classificação cujo disponível não cobre o necessário.
        /// </returns>
        public static List<FaltaOrcamentoRN> Faltas(IEnumerable<RegistoSimplificadoVoz> registos, Func<int, int, Tuple<double, double>> orcamentoECabimento)
        {
            var faltam = new List<FaltaOrcamentoRN>();
            // Records without a positive value, folio or classification are skipped silently. The
            // "|" in the group key keeps folio 1 / classification 23 apart from folio 12 /
            // classification 3.
            foreach (var g in (registos ?? Enumerable.Empty<RegistoSimplificadoVoz>())
                .Where(r => r.Valor > 0 && r.IdFolio > 0 && r.IdClassificacao > 0)
                .GroupBy(r => r.IdFolio + "|" + r.IdClassificacao))
            {
                // The Folio and Rubrica texts for the whole group come from its first record.
                RegistoSimplificadoVoz primeiro = g.First();
                double necessario = UtilService.Arredonda(g.Sum(r => r.Valor), 2);
                // The delegate is called once per group and must return (budget, committed). A
                // null tuple would throw at the next line.
                Tuple<double, double> oc = orcamentoECabimento(primeiro.IdFolio, primeiro.IdClassificacao);
                // Example: records of 60 and 40 in one group need 100; a tuple of (500, 450)
                // leaves 50 available, so a shortfall of 50 is reported.
                double disponivel = UtilService.Arredonda(oc.Item1 - oc.Item2, 2);
                // An available amount exactly equal to the need counts as covered.
                if (disponivel >= necessario)
                {
                    continue;
                }

                faltam.Add(new FaltaOrcamentoRN
                {
                    IdFolio = primeiro.IdFolio,
                    IdClassificacao = primeiro.IdClassificacao,
                    Folio = primeiro.Folio,
                    Rubrica = primeiro.Rubrica,
                    Necessario = necessario,
                    Disponivel = disponivel,
                    Falta = UtilService.Arredonda(necessario - disponivel, 2)
                });
            }

            return faltam;
        }

        /// <summary>
        /// Por defeito os lançamentos tomam a data da Requisição, normalizada ao dia.
        /// </summary>
        public static DateTime DataLancamentosPorDefeito(DateTime dataRequisicao)
        {
            // Drops the time of day so every entry falls on the requisition's calendar day.
            return dataRequisicao.Date;
        }

        /// <summary>
        /// O erro de um pedido de gravação que não traz o que a validação dá — null se está completo.
        /// </summary>
        public static string PedidoGravacaoIncompleto(PedidoCompromissoSimplificado p)
        {
            if (p == null)
            {
                return PorValidar;
            }

            // Both numbers must be present and positive; they are what validation fills in.
            if (!p.NumeroCompromisso.HasValue || p.NumeroCompromisso.Value <= 0
                || !p.NumeroRequisicao.HasValue || p.NumeroRequisicao.Value <= 0)
            {
                // Sem números o pedido não está validado.
                return PorValidar;
            }

            // The dates are only checked for being non-blank; their format is not parsed here.
            if (string.IsNullOrWhiteSpace(p.DataCompromisso) || string.IsNullOrWhiteSpace(p.DataRequisicao)
                || string.IsNullOrWhiteSpace(p.DataLancamentos))
            {
                return PorValidar;
            }

            if (p.Registos == null || p.Registos.Count == 0)
            {
                return PorValidar;
            }

            // Every record needs a positive folio and classification; a null record also fails.
            foreach (PedidoRegistoSimplificado reg in p.Registos)
            {
                if (reg == null || !reg.IdFolio.HasValue || reg.IdFolio.Value <= 0
                    || !reg.IdClassificacao.HasValue || reg.IdClassificacao.Value <= 0)
                {
                    return PorValidar;
                }
            }

            // Registos com RDF: todos com ou todos sem.
            return RdfIncompleto(p);
        }

        /// <summary>Null se nenhum registo traz RDF ou se todos o trazem completo.</summary>
        private static string RdfIncompleto(PedidoCompromissoSimplificado p)
        {
            // Checks run in order: all records or none carry RDF, then every RDF has a number,
            // then the RDF date is present, then each record has an account type and account.
            bool algumComRdf = p.Registos.Any(r => r.Rdf != null);
            if (!algumComRdf)
            {
                return null; // nenhum registo traz RDF
            }

            if (p.Registos.Any(r => r.Rdf == null))
            {
                return PorValidar; // mistura inválida
            }

            // An RDF with no positive number gets its own message asking the user to validate
            // first.
            if (p.Registos.Any(r => !r.Rdf.NumeroRDF.HasValue || r.Rdf.NumeroRDF.Value <= 0))
            {
                return "Valide o compromisso antes de gravar."; // o RDF não foi validado
            }

            if (string.IsNullOrWhiteSpace(p.DataRDF))
            {
                return PorValidar;
            }

            foreach (PedidoRegistoSimplificado r in p.Registos)
            {
                if (string.IsNullOrWhiteSpace(r.Rdf.TipoConta) || string.IsNullOrWhiteSpace(r.Rdf.Conta))
                {
                    return PorValidar;
                }

                // For accounts where RegrasRDF.EConta6 is true, a positive IdLancamentoTipo is
                // also required.
                if (RegrasRDF.EConta6(r.Rdf.Conta) && (!r.Rdf.IdLancamentoTipo.HasValue || r.Rdf.IdLancamentoTipo.Value <= 0))
                {
                    return PorValidar;
                }
            }

            return null;
        }

        /// <summary>Guarda na idempotência o sucesso e a falha que traz os dados do que falhou.</summary>
        public static bool GuardarNaIdempotencia(ResultadoOperacao<CompromissoSimplificadoGravado> r)
        {
            // Keeps successes and failures whose Dados.Falhou is set. A failure with no data
            // returns false, so when this serves as the guardar predicate of
            // RegistoIdempotencia.Executar, a repeat of that request runs again.
            return r != null && (r.Sucesso || (r.Dados != null && r.Dados.Falhou != null));
        }

        public static string LancamentosNoMesBloqueado(DateTime dataRequisicao)
        {
            // The date is shown in the format RegrasRN.DataEcra produces.
            return "O mês da data da requisição (" + RegrasRN.DataEcra(dataRequisicao) + ") está bloqueado: diga a data dos lançamentos, num mês aberto.";
        }

        /// <summary>
        /// O aviso do pedido que falha a meio, com o âmbito do que ficou gravado (RN e RDF).
        /// </summary>
        public static string FalhaParcialComRDF(IEnumerable<RegistoGravadoSimplificado> gravados, int registoFalhado, string erro)
        {
            // A null list of saved records is treated as empty.
            var quais = (gravados ?? Enumerable.Empty<RegistoGravadoSimplificado>()).ToList();
            if (quais.Count == 0)
            {
                // Only these two exact error texts get the "nothing was saved" wording. Any other
                // text, even a small variation, produces the message saying the failed record was
                // saved with an incomplete RDF.
                bool ressalvavel = erro == "não foi possível criar a conta do fornecedor" || erro == ErroGenericoGravacao;
                return ressalvavel
                    ? "Falhou o registo " + registoFalhado + ": " + erro + ". Nada foi gravado. Se a RN ou o RDF desse registo ficaram criados, confira-os no ecrã."
                    : "Falhou o registo " + registoFalhado + ": " + erro + ". O registo " + registoFalhado + " ficou gravado com o RDF incompleto; veja-o no ecrã.";
            }

            // Example: saved records 1 (RN 15, RDF 7) and 2 (RN 16, RDF 0), failed record 3 with
            // error "x" give "Gravados: registo 1 (RN nº 15, RDF nº 7), registo 2 (RN nº 16).
            // Falhou o registo 3: x. …". The RDF number appears only when it is above 0.
            return "Gravados: " + string.Join(", ", quais.Select(g => "registo " + g.Registo + " (RN nº " + g.NumeroRN + (g.NumeroRDF > 0 ? ", RDF nº " + g.NumeroRDF : "") + ")"))
                + ". Falhou o registo " + registoFalhado + ": " + erro + ". Os gravados ficam; trate o resto no ecrã. Se a RN ou o RDF desse registo ficaram criados, confira-os no ecrã.";
        }

        /// <summary>O mesmo aviso para o âmbito só de RN.</summary>
        public static string FalhaParcial(IEnumerable<RegistoGravadoSimplificado> gravados, int registoFalhado, string erro)
        {
            // A null list is treated as empty, as in FalhaParcialComRDF, but every error text gets
            // the same "nothing was saved" wording.
            var quais = (gravados ?? Enumerable.Empty<RegistoGravadoSimplificado>()).ToList();
            if (quais.Count == 0)
            {
                return "Falhou o registo " + registoFalhado + ": " + erro + ". Nada foi gravado. Se a RN desse registo ficou criada, confira-a no ecrã.";
            }

            // Lists each saved record with only its RN number, e.g. "registo 1 (RN nº 15)".
            return "Gravados: " + string.Join(", ", quais.Select(g => "registo " + g.Registo + " (RN nº " + g.NumeroRN + ")"))
                + ". Falhou o registo " + registoFalhado + ": " + erro + ". Os gravados ficam; trate o resto no ecrã. Se a RN desse registo ficou criada, confira-a no ecrã.";
        }
    }
}
