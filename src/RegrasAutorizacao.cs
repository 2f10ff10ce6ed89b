/*
 * Decides from loaded commitment states whether a payment authorisation may go ahead and what to
 * report. Callers check rights with PodeAutorizar, the date with DataPorDefeito and ValidarData,
 * and the selection with ValidarLote and RDFPosteriores. Each commitment goes through Recusa, and
 * requests go through PedidoGravacaoIncompleto and ConfereComPrevia. SemFundos groups the batch
 * and compares group totals with a balance function it is given, and LinhasLog formats the result.
 * Only ValidarLote changes its argument.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Regras da autorização de pagamentos: o que recusar, o que fazer a um lote e o que
    /// escrever no relatório de rejeições, como funções puras sobre os estados carregados.
    /// </summary>
    public static class RegrasAutorizacao
    {
        /// <summary>
        /// O número máximo de compromissos autorizados de cada vez.
        /// </summary>
        public const int MaximoPorLote = 10;

        /// <summary>
        /// User-facing texts; those with placeholders are filled by string.Format with the RDF
        /// number and, for ForaDeAmbito, a reason phrase from Recusa.
        /// </summary>
        public const string SemRDF = "Ainda não existe Nº de RDF, não é possivel Autorizar";
        public const string JaPago = "Documento já Pago, não é possivel alterar a Data de Autorização";
        public const string Transicao = "Este compromisso é de transição. Não é possivel fazer autorização de pagamento";
        public const string JaAutorizado = "O RDF {0} já tem o pagamento autorizado.";
        public const string ForaDeAmbito = "O RDF {0} {1}; trate-o no ecrã.";
        public const string DataAno = "Data Inválida (Ano Económico)";
        public const string DataMesBloqueado = "Data inválida (mês bloqueado)";
        public const string DataFutura = "A data da autorização não pode ser posterior a hoje.";
        public const string NenhumCompromisso = "Não selecionou nenhum Compromisso";
        public const string MuitosCompromissos = "São {0} compromissos; autorize no máximo 10 de cada vez.";
        public const string SemPermissao = "Não tem permissão para autorizar pagamentos.";

        public const string RDFPosterior = "O RDF {0} tem data de {1}, posterior à data da autorização.";

        public const string PedidoIncompleto = "O pedido de gravação está incompleto: {0}.";

        /// <summary>
        /// A razão de recusa de um compromisso, ou null se se pode autorizar.
        /// A primeira condição que se verifique ganha.
        /// </summary>
        public static string Recusa(EstadoPagamentoVoz e)
        {
            // Checks run in this order, so a commitment that is both paid and without an RDF gets
            // JaPago, and an extra-budgetary one reports that before anything else.
            if (e.ExtraOrcamental)
                return string.Format(ForaDeAmbito, e.NumeroRDF, "é extra-orçamental");
            if (e.Transicao)
                return Transicao;
            if (e.Pago)
                return JaPago;
            if (e.NumeroRDF == 0)
                return SemRDF;
            if (e.DataAutorizacao.HasValue)
                return string.Format(JaAutorizado, e.NumeroRDF);
            // The ASE flag or a funding source ending in 019 both put the commitment out of scope.
            if (e.Ase || MedidaAse(e.FF))
                return string.Format(ForaDeAmbito, e.NumeroRDF, "é do ASE");
            if (e.Estornado)
                return string.Format(ForaDeAmbito, e.NumeroRDF, "é um estorno");
            if (e.Anulado)
                return string.Format(ForaDeAmbito, e.NumeroRDF, "está anulado");
            // Reached only after every earlier check passes; a total of exactly zero is refused
            // too.
            if (e.TotalComIva <= 0)
                return string.Format(ForaDeAmbito, e.NumeroRDF, "tem valor zero ou negativo");
            return null;
        }

        /// <summary>
        /// A mensagem para um RDF já pago: o documento em que foi pago e, quando a há, a data.
        /// null se não há documento.
        /// </summary>
        public static string MensagemJaPago(int numeroRDF, int numeroDocumento, DateTime? dataPagamento)
        {
            // A zero or negative document number gives null; with no date the text ends right
            // after "da folha de cofre".
            if (numeroDocumento <= 0) return null;
            string m = "O RDF " + numeroRDF.ToString(CultureInfo.InvariantCulture)
                + " já foi pago no documento " + numeroDocumento.ToString(CultureInfo.InvariantCulture)
                + " da folha de cofre";
            if (dataPagamento.HasValue)
                m += ", a " + dataPagamento.Value.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
            return m + ".";
        }

        /// <summary>
        /// Se a fonte de financiamento é do ASE (termina em "019").
        /// </summary>
        public static bool MedidaAse(string ff)
        {
            // Null becomes empty and spaces are trimmed, so " 123019 " matches and "0190" does
            // not.
            return (ff ?? "").Trim().EndsWith("019", StringComparison.Ordinal);
        }

        /// <summary>
        /// Quem pode autorizar: quem tem autopagamento, o administrador, ou quem tem o perfil SUPERVISOR.
        /// </summary>
        public static bool PodeAutorizar(bool temAutopagto, bool inovar, IEnumerable<string> perfisAtivos)
        {
            if (temAutopagto || inovar)
                return true;
            // Names match after trimming and ignoring case, so " supervisor " qualifies; null
            // entries and a null list grant nothing.
            return perfisAtivos != null && perfisAtivos.Any(p =>
                p != null && string.Equals(p.Trim(), "SUPERVISOR", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A data por defeito da autorização: hoje, mas nunca num ano que já acabou.
        /// </summary>
        public static DateTime DataPorDefeito(DateTime hoje, int anoCivil)
        {
            // Today in 2024 with anoCivil 2023 gives 31 December 2023; with anoCivil 2024 it gives
            // today without the time. A later anoCivil still returns today, which ValidarData
            // flags as DataAno.
            return hoje.Year > anoCivil ? new DateTime(anoCivil, 12, 31) : hoje.Date;
        }

        /// <summary>
        /// Os problemas da data da autorização: fora do ano, num mês bloqueado, ou posterior a hoje.
        /// </summary>
        public static List<string> ValidarData(DateTime data, int anoCivil,
            ICollection<int> mesesBloqueados, DateTime hoje)
        {
            List<string> problemas = new List<string>();
            // Wrong year and blocked month exclude each other, but the future check is separate,
            // so a date in next year after today yields DataAno and DataFutura.
            if (data.Year != anoCivil)
                problemas.Add(DataAno);
            else if (mesesBloqueados != null && mesesBloqueados.Contains(data.Month))
                problemas.Add(DataMesBloqueado);
            if (data.Date > hoje.Date)
                problemas.Add(DataFutura);
            return problemas;
        }

        /// <summary>
        /// Os RDFs do lote com data posterior à da autorização, pela ordem do lote.
        /// </summary>
        public static List<string> RDFPosteriores(IEnumerable<EstadoPagamentoVoz> lote, DateTime data)
        {
            // Only date parts are compared, so an RDF dated the same day passes; lines without an
            // RDF date are skipped.
            return lote.Where(e => e.DataRDF.HasValue && e.DataRDF.Value.Date > data.Date)
                .Select(e => string.Format(RDFPosterior, e.NumeroRDF, e.DataRDF.Value.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture)))
                .ToList();
        }

        /// <summary>
        /// A selecção pedida: nem vazia nem maior que 10. Os compromissos repetidos saem do lote.
        /// </summary>
        public static List<string> ValidarLote(List<EstadoPagamentoVoz> lote)
        {
            List<string> problemas = new List<string>();
            HashSet<int> vistos = new HashSet<int>();
            // Removes later repeats of an IdCompromisso from the caller's list in place, keeping
            // the first; i-- re-reads the element shifted into the freed slot.
            for (int i = 0; i < lote.Count; i++)
            {
                if (!vistos.Add(lote[i].IdCompromisso))
                {
                    lote.RemoveAt(i);
                    i--;
                }
            }
            // Sizes are checked after de-duplication, so eleven entries with one repeat become ten
            // and pass.
            if (lote.Count == 0)
                problemas.Add(NenhumCompromisso);
            else if (lote.Count > MaximoPorLote)
                problemas.Add(string.Format(MuitosCompromissos, lote.Count));
            return problemas;
        }

        private static string ChaveGrupo(EstadoPagamentoVoz e)
        {
            // The separator keeps folio 1, classification 23 ("1##23") apart from folio 12,
            // classification 3 ("12##3").
            return e.IdFolio + "##" + e.IdClassificacao;
        }

        // Antes de 2023 o grupo é só o folio; a partir daí, folio e classificação.
        private static string ChaveGrupo(EstadoPagamentoVoz e, int ano)
        {
            return ano < 2023
                ? e.IdFolio.ToString(CultureInfo.InvariantCulture)
                : ChaveGrupo(e);
        }

        /// <summary>
        /// O total por grupo de fundos do lote. Um único grupo de total negativo não conta.
        /// </summary>
        public static Dictionary<string, double> GruposFundos(IEnumerable<EstadoPagamentoVoz> lote,
            int ano = 2023)
        {
            Dictionary<string, double> grupos = new Dictionary<string, double>();
            foreach (EstadoPagamentoVoz e in lote)
            {
                string chave = ChaveGrupo(e, ano);
                double atual;
                // TryGetValue leaves atual at 0 for a new key. Lines of 100 and -30 in folio 7,
                // classification 12 give {"7##12": 70}.
                grupos.TryGetValue(chave, out atual);
                grupos[chave] = atual + e.TotalComIva;
            }
            // A batch whose only group sums below zero yields no groups, so SemFundos reports
            // nothing; negative groups among several are kept.
            if (grupos.Count == 1 && grupos.Values.Sum() < 0)
                return new Dictionary<string, double>();
            return grupos;
        }

        /// <summary>
        /// Os compromissos do lote que ficariam sem fundos: todos os de cada grupo cujo saldo
        /// não cobre o total do grupo.
        /// </summary>
        public static List<SemFundosVoz> SemFundos(IEnumerable<EstadoPagamentoVoz> lote,
            Func<int, int, double> saldo, int ano = 2023)
        {
            List<EstadoPagamentoVoz> estados = lote.ToList();
            List<SemFundosVoz> semFundos = new List<SemFundosVoz>();
            foreach (KeyValuePair<string, double> grupo in GruposFundos(estados, ano))
            {
                EstadoPagamentoVoz primeiro = estados.First(e => ChaveGrupo(e, ano) == grupo.Key);
                // The balance is asked once per group with the first line's folio and
                // classification; before 2023 that first line's classification chooses the balance
                // for the whole folio.
                double saldoAntes = saldo(primeiro.IdFolio, primeiro.IdClassificacao);
                // Only the group total is rounded to cents, and a balance equal to it suffices. A
                // total of 150.004 becomes 150.00; with balance 120, each line is listed carrying
                // 150 and 120, not its own value.
                double aRetirar = UtilService.Arredonda(grupo.Value, 2);
                if (saldoAntes >= aRetirar)
                    continue;
                foreach (EstadoPagamentoVoz e in estados.Where(x => ChaveGrupo(x, ano) == grupo.Key))
                    semFundos.Add(new SemFundosVoz
                    {
                        NumeroRDF = e.NumeroRDF,
                        FF = e.FF,
                        Atividade = e.Atividade,
                        ValorDespesa = aRetirar,
                        Saldo = saldoAntes
                    });
            }
            return semFundos;
        }

        /// <summary>
        /// Os sem fundos cujo RDF foi de facto autorizado.
        /// </summary>
        public static List<SemFundosVoz> SemFundosAutorizados(IEnumerable<SemFundosVoz> semFundos,
            ICollection<int> rdfsAutorizados)
        {
            // A null shortfall list gives an empty list; rdfsAutorizados must not be null.
            return (semFundos ?? Enumerable.Empty<SemFundosVoz>()).Where(s => rdfsAutorizados.Contains(s.NumeroRDF)).ToList();
        }

        /// <summary>
        /// O número de ordem a atribuir ao lote: o menor já atribuído, ou o próximo livre se
        /// o lote está vazio ou algum compromisso ainda não tem número.
        /// </summary>
        public static int NumeroDoLote(IEnumerable<EstadoPagamentoVoz> estados, int proximo)
        {
            List<EstadoPagamentoVoz> lote = estados.ToList();
            // With proximo 9: numbers 5 and 3 give 3, numbers 5 and 0 give 9, an empty batch gives
            // 9.
            if (lote.Count == 0 || lote.Any(e => e.NumeroAutorizacao <= 0))
                return proximo;
            return lote.Min(e => e.NumeroAutorizacao);
        }

        /// <summary>
        /// Se o que o browser confirma casa com o compromisso: o mesmo número de compromisso,
        /// quando vem, e o mesmo total com IVA arredondado ao cêntimo, quando vem.
        /// </summary>
        public static bool ConfereComPrevia(int numeroCompromisso, double totalComIva, PedidoCompromissoPagamento c)
        {
            // A missing or non-positive number is not checked, nor a missing total, so a line with
            // neither always matches.
            if (c.NumeroCompromisso.HasValue && c.NumeroCompromisso.Value > 0
                && c.NumeroCompromisso.Value != numeroCompromisso)
                return false;
            // Both sides are rounded to cents first, so 99.999 and 100.00 count as equal.
            if (c.TotalComIva.HasValue
                && UtilService.Arredonda(c.TotalComIva.Value, 2) != UtilService.Arredonda(totalComIva, 2))
                return false;
            return true;
        }

        private static readonly CultureInfo Pt = CultureInfo.GetCultureInfo("pt-PT");

        /// <summary>
        /// As linhas do relatório de rejeições, uma por compromisso sem fundos.
        /// </summary>
        public static string LinhasLog(IEnumerable<SemFundosVoz> semFundos)
        {
            // Joined by CRLF with no trailing break; empty input gives an empty string. Amounts
            // use "N" with pt-PT, giving a decimal comma and that culture's grouping.
            return string.Join("\r\n", semFundos.Select(s =>
                "Doc: " + s.NumeroRDF + " FF: " + s.FF + " Ativ: " + s.Atividade
                + " Val. despesa: " + s.ValorDespesa.ToString("N", Pt) + " Saldo:" + s.Saldo.ToString("N", Pt)));
        }

        /// <summary>
        /// O que falta num pedido de autorização, ou null se está completo.
        /// </summary>
        public static string PedidoGravacaoIncompleto(PedidoAutorizacao p)
        {
            // Stops at the first gap, in the order request, date, number, lines, identifiers; the
            // date is only tested for non-blank text, not parsed.
            if (p == null)
                return string.Format(PedidoIncompleto, "sem pedido");
            if (string.IsNullOrWhiteSpace(p.Data))
                return string.Format(PedidoIncompleto, "falta a data");
            if (!p.NumeroAutorizacao.HasValue || p.NumeroAutorizacao.Value <= 0)
                return string.Format(PedidoIncompleto, "falta o número de autorização");
            if (p.Compromissos == null || p.Compromissos.Count == 0)
                return string.Format(PedidoIncompleto, "faltam os compromissos");
            if (p.Compromissos.Any(c => c == null || !c.IdCompromisso.HasValue || c.IdCompromisso.Value <= 0))
                return string.Format(PedidoIncompleto, "falta o identificador de um compromisso");
            return null;
        }
    }
}
