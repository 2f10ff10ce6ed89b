/*
 * Pure validation and formatting rules for paying commitments by voice. Each Validar method
 * returns a list of user-facing messages, which is empty when the check passes, while Recusa and
 * PedidoGravacaoIncompleto return one message at a time. A caller resolves the spoken payment form
 * with Forma, then passes that result to ValidarForma and DescricaoCabecalho. Dates are checked
 * against the civil year using holiday and blocked-month inputs supplied from outside, and
 * DiaUtilAnterior offers the nearest earlier day those same rules accept. ValidarLote changes the
 * list it receives, so later checks on that list see it without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Regras de pagamento por voz - funções puras.
    /// </summary>
    public static class RegrasPagamento
    {
        /// <summary>Pagam-se no máximo 10 registos de cada vez.</summary>
        public const int MaximoPorLote = 10;

        /// <summary>
        /// These are user-facing messages. The ones holding {0}, {1} or {2} are string.Format
        /// templates, filled below with RDF numbers and with dates formatted by Dia.
        /// </summary>
        public const string SemForma = "Não indicou a Forma de Pagamento";
        public const string ChequeSemNumero = "Número de Cheque inválido";
        public const string NumerarioVarios = "Não pode pagar mais do que 1 registo através de numerário";
        public const string DataForaAno = "Data inválida (fora do ano económico)";
        public const string FimDeSemana = "Data inválida (não é possivel efetuar registos contabilísticos ao Sábados ou Domingos)";
        public const string Feriado = "Data inválida (Feriado)";
        public const string MesBloqueado = "Data inválida (mês bloqueado)";
        public const string NaoAutorizado = "O RDF {0} ainda não tem o pagamento autorizado.";
        public const string JaPago = "O RDF {0} já foi pago.";
        public const string VariosFornecedores = "Os RDF são de fornecedores diferentes; pague um fornecedor de cada vez.";
        public const string AntesAutorizacao = "Data de pagamento {0} do RDF nº {1} é inferior à data de autorização {2}";
        public const string RDFPosterior = "RDF Nº {0} tem uma data superior a {1}";
        public const string Alterado = "O RDF {0} foi alterado entretanto; prepare de novo.";
        public const string SemConta2 = "O RDF {0} não tem lançamentos de RDF; trate-o no ecrã.";
        public const string DebitoCredito = "O Total Débito é diferente do Total Crédito";
        public const string NenhumRegisto = "Não indicou nenhum registo para Pagamento";
        public const string MuitosCompromissos = "São {0} compromissos; pague no máximo 10 de cada vez.";
        public const string SemContas = "Não existem Contas";

        /// <summary>
        /// A fixed dd-MM-yyyy pattern with the invariant culture, so dates in messages read the
        /// same whatever the server culture is.
        /// </summary>
        private static string Dia(DateTime d) { return d.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Por que recusa um compromisso: a primeira razão. Extra-orçamental,
        /// transição, já pago, sem RDF e sem autorização são tratados aqui; o resto
        /// vem das regras da autorização.
        /// </summary>
        public static string Recusa(EstadoPagamentoVoz e)
        {
            // The checks run in this order and the first match wins, so a paid extra-budget
            // commitment is reported as extra-budget, not as paid.
            if (e.ExtraOrcamental) return string.Format("O RDF {0} {1}; trate-o no ecrã.",
                e.NumeroRDF, "é extra-orçamental");
            if (e.Transicao) return "Este compromisso é de transição. Não é possivel fazer autorização de pagamento";
            // When RegrasAutorizacao.MensagemJaPago returns null, the generic JaPago text with the
            // RDF number is used instead.
            if (e.Pago)
                return RegrasAutorizacao.MensagemJaPago(e.NumeroRDF, e.NumeroDocumentoPagamento, e.DataPagamento)
                    ?? string.Format(JaPago, e.NumeroRDF);
            if (e.NumeroRDF == 0) return "Ainda não existe Nº de RDF, não é possivel Autorizar";
            if (e.DataAutorizacao == null) return string.Format(NaoAutorizado, e.NumeroRDF);
            // The remaining reasons come from RegrasAutorizacao.Recusa, given a copy of the state
            // in which DataAutorizacao is null and Pago is false. NumeroDocumentoPagamento and
            // DataPagamento are not carried into the copy.
            return RegrasAutorizacao.Recusa(new EstadoPagamentoVoz
            {
                IdCompromisso = e.IdCompromisso, NumeroCompromisso = e.NumeroCompromisso,
                NumeroRDF = e.NumeroRDF, DataRDF = e.DataRDF,
                DataAutorizacao = null, NumeroAutorizacao = e.NumeroAutorizacao,
                Pago = false, Anulado = e.Anulado, Estornado = e.Estornado,
                ExtraOrcamental = e.ExtraOrcamental, Ase = e.Ase, Transicao = e.Transicao,
                TotalComIva = e.TotalComIva, IdFornecedor = e.IdFornecedor,
                Fornecedor = e.Fornecedor, IdFolio = e.IdFolio,
                IdClassificacao = e.IdClassificacao, FF = e.FF, Atividade = e.Atividade
            });
        }

        /// <summary>
        /// Em minúsculas e sem acentos: decompõe em FormD e retira as marcas
        /// não espaçadas (acentos e cedilhas).
        /// </summary>
        private static string SemAcentos(string s)
        {
            // Example: " Transferência " is trimmed and lower-cased to "transferência". FormD then
            // splits ê into e plus a combining circumflex, which the loop drops, giving
            // "transferencia". Null becomes an empty string.
            var n = (s ?? "").Trim().ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD);
            var sb = new System.Text.StringBuilder();
            foreach (var ch in n)
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) sb.Append(ch);
            return sb.ToString();
        }

        /// <summary>
        /// Maps a spoken payment form to its fixed ids, matching without regard to case or accents,
        /// so "Numerário", "NUMERARIO" and "numerario" all give IdTipoMovimento 10. Any other text,
        /// including null, gives null, which ValidarForma reports as SemForma.
        /// </summary>
        public static FormaPagamentoVoz Forma(string forma)
        {
            // Sem acentos e em minúsculas.
            switch (SemAcentos(forma))
            {
                case "cheque":
                    return new FormaPagamentoVoz { Nome = "cheque", IdTipoMovimento = 8, FkTipoPagamento = 3 };
                case "transferencia":
                    return new FormaPagamentoVoz { Nome = "transferência", IdTipoMovimento = 9, FkTipoPagamento = 2 };
                case "numerario":
                    return new FormaPagamentoVoz { Nome = "numerário", IdTipoMovimento = 10, FkTipoPagamento = 1 };
                default: return null;
            }
        }

        /// <summary>
        /// A null form stops at SemForma alone. Otherwise id 8 (cheque, as Forma builds it) needs a
        /// non-blank cheque number, and id 10 (cash) allows only one commitment. A form has a
        /// single id, so at most one of these two messages results.
        /// </summary>
        public static List<string> ValidarForma(FormaPagamentoVoz f, string numeroCheque, int compromissos)
        {
            var a = new List<string>();
            if (f == null) { a.Add(SemForma); return a; }
            if (f.IdTipoMovimento == 8 && string.IsNullOrWhiteSpace(numeroCheque)) a.Add(ChequeSemNumero);
            if (f.IdTipoMovimento == 10 && compromissos > 1) a.Add(NumerarioVarios);
            return a;
        }

        // A data por defeito é hoje, se for este ano, caso contrário o último dia do ano.
        public static DateTime DataPorDefeito(DateTime hoje, int anoCivil)
        {
            // If today lies in a year other than anoCivil, before or after it, the result is 31
            // December of anoCivil. The time of day is dropped.
            return hoje.Year == anoCivil ? hoje.Date : new DateTime(anoCivil, 12, 31);
        }

        private static bool FimDeSemanaDia(DateTime d)
        {
            return d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday;
        }

        // Fim de semana, feriado, fora do ano e mês bloqueado. O feriado e os
        // meses bloqueados chegam de fora, porque não estão nas regras puras.
        //
        // Aqui não se avança o dia (o diagnóstico apenas recusa); para avançar, o
        // caminho é `DiaUtilAnterior`.
        public static List<string> ValidarData(DateTime data, int anoCivil,
            Func<DateTime, bool> feriado, ICollection<int> mesesBloqueados)
        {
            var a = new List<string>();
            // A date outside the year stops the checks with that single message.
            if (data.Year != anoCivil) { a.Add(DataForaAno); return a; }
            // A weekend day is reported as weekend only, and the holiday callback is never called
            // for it. A null callback skips the holiday check.
            if (FimDeSemanaDia(data)) a.Add(FimDeSemana);
            else if (feriado != null && feriado(data.Date)) a.Add(Feriado);
            // This check is independent of the day checks, so a weekend or holiday in a blocked
            // month gives two messages.
            if (mesesBloqueados != null && mesesBloqueados.Contains(data.Month)) a.Add(MesBloqueado);
            return a;
        }

        /// <summary>
        /// O dia que as regras aceitam antes de <paramref name="data"/>: o anterior
        /// que não é fim de semana, feriado nem mês bloqueado, dentro do ano. Null
        /// se não houver nenhum.
        /// </summary>
        public static DateTime? DiaUtilAnterior(DateTime data, int anoCivil,
            Func<DateTime, bool> feriado, ICollection<int> mesesBloqueados)
        {
            // The search starts the day before data and walks back one day at a time, stopping
            // when it leaves anoCivil. A data on 1 January of anoCivil therefore yields null at
            // once, and so does a year whose earlier days are all rejected.
            var d = data.Date.AddDays(-1);
            while (d.Year == anoCivil)
            {
                // These are the same rules as in ValidarData, applied to the day part only. A null
                // callback or a null collection accepts on that rule.
                if (!FimDeSemanaDia(d) && (feriado == null || !feriado(d))
                    && (mesesBloqueados == null || !mesesBloqueados.Contains(d.Month)))
                    return d;
                d = d.AddDays(-1);
            }
            return null;
        }

        public static List<string> ValidarDatasCompromissos(IEnumerable<EstadoPagamentoVoz> lote, DateTime data)
        {
            var a = new List<string>();
            foreach (var c in lote)
            {
                // Each commitment yields at most one message. A payment day before the
                // authorization day is reported, and continue skips the RDF check. A null
                // authorization date skips this test.
                if (c.DataAutorizacao != null && data.Date < c.DataAutorizacao.Value.Date)
                {
                    a.Add(string.Format(AntesAutorizacao, Dia(data), c.NumeroRDF, Dia(c.DataAutorizacao.Value)));
                    continue;
                }
                // The RDF date is reported only when its day falls after the payment day. A null
                // RDF date passes.
                if (c.DataRDF != null && c.DataRDF.Value.Date > data.Date)
                    a.Add(string.Format(RDFPosterior, c.NumeroRDF, Dia(data)));
            }
            return a;
        }

        /// <summary>
        /// Duplicate IdCompromisso entries are removed from the caller's own list before counting,
        /// and the first of each is kept. As a result, the count shown in MuitosCompromissos and
        /// any later use of the list see the deduplicated batch.
        /// </summary>
        public static List<string> ValidarLote(List<EstadoPagamentoVoz> lote)
        {
            var a = new List<string>();
            // O mesmo compromisso não entra duas vezes no mesmo lote.
            var vistos = new HashSet<int>();
            for (int i = 0; i < lote.Count; i++)
                if (!vistos.Add(lote[i].IdCompromisso)) { lote.RemoveAt(i); i--; }
            if (lote.Count == 0) a.Add(NenhumRegisto);
            else if (lote.Count > MaximoPorLote) a.Add(string.Format(MuitosCompromissos, lote.Count));
            // This check runs even for an empty or oversized batch. An empty list has zero
            // distinct suppliers and adds nothing.
            if (lote.Select(e => e.IdFornecedor).Distinct().Count() > 1) a.Add(VariosFornecedores);
            return a;
        }

        /// <summary>
        /// Os lançamentos têm de existir, todos com conta, e o total a débito
        /// tem de igualar o total a crédito.
        /// </summary>
        public static List<string> ValidarLancamentos(IEnumerable<LancamentoPagamentoVoz> lancamentos)
        {
            var a = new List<string>();
            // A null sequence is treated as empty and gives only SemContas.
            var l = (lancamentos ?? Enumerable.Empty<LancamentoPagamentoVoz>()).ToList();
            if (l.Count == 0) { a.Add(SemContas); return a; }
            // One SemConta2 message is produced per distinct RDF number that has at least one
            // entry with a blank account, however many such entries it has.
            foreach (var r in l.Where(x => string.IsNullOrWhiteSpace(x.Conta))
                               .Select(x => x.NumeroRDF).Distinct())
                a.Add(string.Format(SemConta2, r));
            // The debit sum and the credit sum each go through UtilService.Arredonda with 2 before
            // comparing, so the test is on those two results, not on the raw double sums.
            if (ContabilidadeDAL.DAL.UtilService.Arredonda(l.Sum(x => x.Debito), 2)
                != ContabilidadeDAL.DAL.UtilService.Arredonda(l.Sum(x => x.Credito), 2)) a.Add(DebitoCredito);
            return a;
        }

        /// <summary>
        /// A descrição do cabeçalho: o número do cheque ou a transferência com a
        /// descrição indicada; as outras formas deixam o campo a vazio.
        /// </summary>
        public static string DescricaoCabecalho(FormaPagamentoVoz f, string numeroCheque, string descricao)
        {
            if (f == null) return "";
            // A null or blank cheque number still yields "Cheque Nº " followed by nothing. The
            // missing number is reported by ValidarForma, not here.
            if (f.IdTipoMovimento == 8) return "Cheque Nº " + (numeroCheque ?? "").Trim();
            // Example: descricao " fatura 12 " gives "Transferência Bancária fatura 12", while a
            // blank descricao leaves only "Transferência Bancária".
            if (f.IdTipoMovimento == 9)
                return string.IsNullOrWhiteSpace(descricao)
                    ? "Transferência Bancária"
                    : "Transferência Bancária " + descricao.Trim();
            return "";
        }

        /// <summary>
        /// Example: fornecedor "Papelaria" and RDF 37 give "Papelaria - Doc. 37". A null fornecedor
        /// leaves text that starts with " - Doc.".
        /// </summary>
        public static string DescricaoLinha(string fornecedor, int numeroRDF)
        {
            return fornecedor + " - Doc. " + numeroRDF.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>O pedido precisa de tudo o que o servidor insere ou grava.</summary>
        public static string PedidoGravacaoIncompleto(PedidoPagamento p)
        {
            // Fields are checked in this order and only the first gap is reported, as a sentence
            // such as "O pedido de gravação está incompleto: falta a data.".
            if (p == null) return string.Format("{0} {1}.", "O pedido de gravação está incompleto:", "sem pedido");
            if (string.IsNullOrWhiteSpace(p.Forma)) return string.Format("{0} {1}.", "O pedido de gravação está incompleto:", "falta a forma de pagamento");
            if (string.IsNullOrWhiteSpace(p.Data)) return string.Format("{0} {1}.", "O pedido de gravação está incompleto:", "falta a data");
            if (!p.NumeroDocumento.HasValue || p.NumeroDocumento.Value <= 0)
                return string.Format("{0} {1}.", "O pedido de gravação está incompleto:", "falta o número do documento");
            if (p.Compromissos == null || p.Compromissos.Count == 0)
                return string.Format("{0} {1}.", "O pedido de gravação está incompleto:", "faltam os compromissos");
            // This test rejects null items first, which lets the value test that follows read
            // c.TotalComIva without its own null check.
            if (p.Compromissos.Any(c => c == null || c.IdCompromisso == null || c.IdCompromisso.Value <= 0))
                return string.Format("{0} {1}.", "O pedido de gravação está incompleto:", "falta o identificador de um compromisso");
            if (p.Compromissos.Any(c => c.TotalComIva == null)) return string.Format("{0} {1}.", "O pedido de gravação está incompleto:", "falta o valor de um compromisso");
            // Null means nothing is missing.
            return null;
        }
    }
}
