/*
 * Builds, previews and saves the payment of commitments (DTOEncargo) on a cash sheet.
 * CriarLancamentos picks the journal-entry mapper by the movement type of the chosen
 * FormaPagamentoVoz, and Vista and ContaTesouraria turn those entries into screen data. Gravar
 * then runs in a fixed order: it reads the year's highest cash sheet, saves the sheet, starts the
 * operation, builds extra entries per commitment, links the entries to the new sheet and registers
 * them, ends the operation, and may renumber ASE documents. Before each stage it moves a message
 * variable forward, so a failure returns the text for the stage reached. When the sheet save
 * itself fails, DepoisDeFalharOSave compares sheets against the earlier snapshot to tell whether
 * anything was saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.Services;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Um compromisso tal como aparece nas listas do módulo de acessibilidade.
    /// </summary>
    public class CompromissoAutorizacaoVoz
    {
        public int IdCompromisso { get; set; }
        public int NumeroCompromisso { get; set; }
        public int NumeroRDF { get; set; }
        public string DataRDF { get; set; }
        public string Fornecedor { get; set; }
        public double TotalComIva { get; set; }
    }

    /// <summary>
    /// Um compromisso autorizado por pagar, com a data da autorização.
    /// </summary>
    public class CompromissoPagamentoVoz : CompromissoAutorizacaoVoz
    {
        public string DataAutorizacao { get; set; }
    }

    /// <summary>
    /// Um compromisso com o seu estado de pagamento.
    /// </summary>
    public class EstadoPagamentoVoz
    {
        public int IdCompromisso { get; set; }
        public int NumeroCompromisso { get; set; }
        public int NumeroRDF { get; set; }
        public DateTime? DataRDF { get; set; }
        public DateTime? DataAutorizacao { get; set; }
        public int NumeroAutorizacao { get; set; }

        public bool Pago { get; set; }
        public int NumeroDocumentoPagamento { get; set; }
        public DateTime? DataPagamento { get; set; }

        public bool Anulado { get; set; }
        public bool Estornado { get; set; }

        public bool ExtraOrcamental { get; set; }
        public bool Ase { get; set; }
        public bool Transicao { get; set; }

        public double TotalComIva { get; set; }
        public int IdFornecedor { get; set; }
        public string Fornecedor { get; set; }
        public int IdFolio { get; set; }
        public int IdClassificacao { get; set; }
        public string FF { get; set; }
        public string Atividade { get; set; }
    }

    /// <summary>
    /// Um tipo de movimento do cofre: o nome, o identificador do tipo de movimento e o tipo de pagamento.
    /// </summary>
    public class FormaPagamentoVoz
    {
        public string Nome { get; set; }
        /// <summary>
        /// The value CriarLancamentos and Parametros switch on; it is also passed to the sheet save
        /// and the new-sheet lookup.
        /// </summary>
        public int IdTipoMovimento { get; set; }
        public int FkTipoPagamento { get; set; }
    }

    /// <summary>
    /// Um lançamento contabilístico tal como é mostrado antes de o pagamento ser gravado, com o RDF
    /// a que diz respeito.
    /// </summary>
    public class LancamentoPagamentoVoz
    {
        public string Conta { get; set; }
        public double Debito { get; set; }
        public double Credito { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Filled by Vista from the commitment list, not from the entry itself.
        /// </summary>
        public int NumeroRDF { get; set; }
    }

    /// <summary>
    /// Grava o pagamento por comando de voz: a folha de cofre dos RDF, os lançamentos por RDF e o
    /// fecho da operação.
    /// </summary>
    public class GravacaoPagamento
    {
        /// <summary>
        /// Each message matches a stage of Gravar; mensagem is set to the next one just before that
        /// stage starts, and Gravar returns whichever was current when an exception was thrown.
        /// </summary>
        public const string FalhouAntes = "Não foi possível gravar o pagamento; não ficou nada gravado.";
        public const string FalhouFolha = "Houve um erro ao gravar a folha de cofre; pode ter ficado gravada, com os compromissos dados como pagos, sem os lançamentos. Veja a folha de cofre no ecrã.";
        public const string FalhouLancamentos = "A folha de cofre ficou gravada, mas os lançamentos podem não estar completos; veja no ecrã.";
        public const string FalhouFimOperacao = "O pagamento e os lançamentos ficaram gravados, mas ficou assinalado um processamento incompleto; veja a folha de cofre no ecrã.";
        public const string FalhouRenumeracaoAse = "O pagamento ficou gravado, mas os documentos do ASE não foram renumerados; veja a folha de cofre no ecrã.";

        public const string DescricaoOperacao = "PAGAMENTO RDF";
        /// <summary>
        /// Sheet id given to the mappers while no cash sheet exists yet; LigarFolha later sets
        /// _FKFolhaCofre of each entry to the saved sheet.
        /// </summary>
        public const int IdFolhaPrevia = -99;
        /// <summary>
        /// Lower bound for RenumeraAse: from this year on, when ASE applies, documents are
        /// renumbered after the payment.
        /// </summary>
        public const int AnoRenumeracaoAse = 2016;

        /// <summary>
        /// Supplies the school id, the context year, whether ASE applies (TemAse) and the log IP
        /// passed to the save calls.
        /// </summary>
        private readonly ContextoOperacao _ctx;

        public GravacaoPagamento(ContextoOperacao ctx)
        {
            _ctx = ctx;
        }

        /// <summary>
        /// Os lançamentos de um pagamento de compromissos, pela forma de pagamento escolhida, ainda
        /// sem folha (IdFolhaPrevia).
        /// </summary>
        public List<DTOLancamentoContaPOC> CriarLancamentos(List<DTOEncargo> compromissos, FormaPagamentoVoz f,
            string numeroCheque, DateTime data)
        {
            // No commitments or no payment form gives an empty list, so callers never receive
            // null.
            if (compromissos == null || compromissos.Count == 0 || f == null)
                return new List<DTOLancamentoContaPOC>();

            List<DTOLancamentoContaPOC> l = null;
            // Only movement types 8, 9 and 10 have a mapper; any other type leaves l null and
            // yields an empty list. The time of day is dropped with data.Date, and a null cheque
            // number becomes an empty string.
            switch (f.IdTipoMovimento)
            {
                case 8:
                    l = MapeadorLancamentosPoc.ParaPagamentoPorCheque(IdFolhaPrevia, compromissos,
                        (numeroCheque ?? "").Trim(), data.Date, false);
                    break;
                case 9:
                    l = MapeadorLancamentosPoc.ParaPagamentoPorTransferencia(IdFolhaPrevia, compromissos,
                        data.Date, false);
                    break;
                case 10:
                    l = MapeadorLancamentosPoc.ParaPagamentoEmNumerario(IdFolhaPrevia, compromissos,
                        data.Date, false);
                    break;
            }
            return l ?? new List<DTOLancamentoContaPOC>();
        }

        /// <summary>
        /// Os lançamentos prontos para mostrar no ecrã, com o número do RDF do último compromisso
        /// encontrado na lista.
        /// </summary>
        public static List<LancamentoPagamentoVoz> Vista(List<DTOLancamentoContaPOC> l,
            IEnumerable<DTOEncargo> compromissos)
        {
            // Maps a commitment id to its RDF number; if a commitment appears twice, the first
            // occurrence's number is kept.
            Dictionary<int, int> numeroPorCompromisso = new Dictionary<int, int>();
            foreach (DTOEncargo e in (compromissos ?? Enumerable.Empty<DTOEncargo>()))
                if (e != null && !numeroPorCompromisso.ContainsKey(e.PK_Encargo))
                    numeroPorCompromisso[e.PK_Encargo] = e.Numero_RDF;

            List<LancamentoPagamentoVoz> r = new List<LancamentoPagamentoVoz>();
            // Entries with no commitment (_FKEncargo 0), or with an unknown one, keep the RDF
            // number of the last matched entry. Example: with commitments 1→RDF 30 and 2→RDF 31,
            // entries with FK 1, 0, 2, 0 show 30, 30, 31, 31; entries before the first match show
            // 0.
            int atual = 0;
            foreach (DTOLancamentoContaPOC x in (l ?? new List<DTOLancamentoContaPOC>()))
            {
                if (x._FKEncargo != 0)
                {
                    int n;
                    if (numeroPorCompromisso.TryGetValue(x._FKEncargo, out n))
                        atual = n;
                }
                r.Add(new LancamentoPagamentoVoz
                {
                    Conta = (x._ContaPOC ?? "").Trim(),
                    Debito = x._ValorDebito,
                    Credito = x._ValorCredito,
                    Descricao = x._DescricaoLancamento ?? "",
                    NumeroRDF = atual
                });
            }
            return r;
        }

        /// <summary>
        /// As contas dos lançamentos que não são de um compromisso, sem repetições nem vazias,
        /// separadas por vírgulas.
        /// </summary>
        public static string ContaTesouraria(IEnumerable<DTOLancamentoContaPOC> l)
        {
            // Keeps only entries with no commitment, trims the accounts, and drops empties and
            // repeats in first-seen order; accounts " A", "A", "B" and "" give "A, B".
            List<string> contas = (l ?? Enumerable.Empty<DTOLancamentoContaPOC>())
                .Where(x => x._FKEncargo == 0)
                .Select(x => (x._ContaPOC ?? "").Trim())
                .Where(c => c != "")
                .Distinct()
                .ToList();
            return string.Join(", ", contas);
        }

        /// <summary>
        /// Os parâmetros da folha de cofre: o número só no cheque e na transferência, a descrição só
        /// na transferência, e o total dos compromissos arredondado a duas casas.
        /// </summary>
        public static ParametrosFolhaCofre Parametros(FormaPagamentoVoz f, string numero, string descricao,
            List<DTOEncargo> compromissos)
        {
            // A null payment form gives type 0, so both number and description become empty.
            // Example: type 10 with number "123" still stores "" as the cheque number.
            int tipo = f == null ? 0 : f.IdTipoMovimento;
            // The sum is rounded only at the end; commitments of 100.0 and 23.456 give a Total of
            // 123.46.
            double total = (compromissos ?? new List<DTOEncargo>()).Sum(e => e.Valor_TotalComIva);
            return new ParametrosFolhaCofre
            {
                IdTipoMovimento = tipo,
                NumeroCheque = (tipo == 8 || tipo == 9) ? (numero ?? "").Trim() : "",
                Descricao = tipo == 9 ? (descricao ?? "").Trim() : "",
                Total = UtilService.Arredonda(total, 2)
            };
        }

        /// <summary>
        /// Os lançamentos agrupados por compromisso, na ordem dos compromissos.
        /// </summary>
        public static List<KeyValuePair<int, List<DTOLancamentoContaPOC>>> PorCompromisso(
            List<DTOLancamentoContaPOC> l, IEnumerable<DTOEncargo> compromissos)
        {
            List<DTOLancamentoContaPOC> f = l ?? new List<DTOLancamentoContaPOC>();
            List<KeyValuePair<int, List<DTOLancamentoContaPOC>>> r = new List<KeyValuePair<int, List<DTOLancamentoContaPOC>>>();
            // Gives one group per distinct commitment id, in commitment order, and a commitment
            // with no entries gets an empty list. Entries whose _FKEncargo matches no commitment,
            // including 0, fall in no group but stay in l, which Gravar registers in full.
            foreach (int id in (compromissos ?? Enumerable.Empty<DTOEncargo>())
                .Select(e => e.PK_Encargo).Distinct())
            {
                r.Add(new KeyValuePair<int, List<DTOLancamentoContaPOC>>(
                    id, f.Where(x => x._FKEncargo == id).ToList()));
            }
            return r;
        }

        /// <summary>
        /// Liga os lançamentos à folha já gravada.
        /// </summary>
        public static void LigarFolha(List<DTOLancamentoContaPOC> l, int idFolhaCofre)
        {
            // Changes the entries in place; Gravar calls this after the extra entries are built
            // and before registering, so the registered entries carry the saved sheet id.
            foreach (DTOLancamentoContaPOC x in (l ?? new List<DTOLancamentoContaPOC>()))
                x._FKFolhaCofre = idFolhaCofre;
        }

        /// <summary>
        /// A mensagem quando o save da folha falha: se há folhas novas, ou se não foi possível saber,
        /// a folha pode ter ficado gravada.
        /// </summary>
        public static string FalhaDoSave(List<int> folhasNovas)
        {
            // Null means the lookup could not be done, so the cautious FalhouFolha is returned;
            // only a confirmed empty list returns FalhouAntes. Example: null or [12] gives
            // FalhouFolha, and [] gives FalhouAntes.
            return folhasNovas == null || folhasNovas.Count > 0 ? FalhouFolha : FalhouAntes;
        }

        /// <summary>
        /// A folha a assinalar depois de uma falha no save: a mais antiga das folhas novas, ou 0.
        /// </summary>
        public static int FolhaAMarcar(List<int> folhasNovas)
        {
            // Example: [15, 12] marks 12; null or empty gives 0, which DepoisDeFalharOSave treats
            // as nothing to mark.
            return folhasNovas == null || folhasNovas.Count == 0 ? 0 : folhasNovas.Min();
        }

        /// <summary>
        /// Se é para renumerar os documentos do ASE da folha.
        /// </summary>
        public static bool RenumeraAse(int ano, bool temAse)
        {
            // Example: with temAse true, a year one below AnoRenumeracaoAse gives false, and
            // AnoRenumeracaoAse itself gives true.
            return ano >= AnoRenumeracaoAse && temAse;
        }

        /// <summary>
        /// Grava a folha de cofre dos RDF, os lançamentos por RDF e fecha a operação. Devolve null se
        /// correu bem, ou a mensagem de erro conforme o ponto em que falhou.
        /// </summary>
        public string Gravar(List<DTOEncargo> compromissos, FormaPagamentoVoz f, string numero,
            string descricao, DateTime data, List<DTOLancamentoContaPOC> l, out int idFolhaCofre)
        {
            // idFolhaCofre stays 0 unless the save returns, so the caller gets the saved sheet id
            // even when a later stage returns a message.
            idFolhaCofre = 0;
            DateTime dia = data.Date;
            // Starts as FalhouAntes, so a failure while building the parameters or reading the
            // catalogue reports that nothing was saved.
            string mensagem = GravacaoPagamento.FalhouAntes;
            // -1 means the snapshot was never taken; DepoisDeFalharOSave then skips the lookup and
            // reports the sheet as possibly saved.
            int maiorAntes = -1;
            CatalogoPagamentos catalogo = new CatalogoPagamentos(_ctx);
            try
            {
                ParametrosFolhaCofre p = Parametros(f, numero, descricao, compromissos);
                bool temAse = _ctx.TemAse;
                ApplicationHelper.TipoRegistoOperacoesPrograma tipoPag =
                    ApplicationHelper.TipoRegistoOperacoesPrograma.Certa_Pagamento;

                // Takes the highest sheet number of the year before saving; after a failed save it
                // is used to find sheets created since.
                maiorAntes = catalogo.MaiorFolhaCofre(dia.Year);

                mensagem = GravacaoPagamento.FalhouFolha;
                idFolhaCofre = new FolhaCofreService().SaveFolhaCofrePagamentoEncargos(
                    _ctx.IdEscola, dia.Year, dia,
                    p.IdTipoMovimento, p.NumeroCheque, 0, p.Total,
                    compromissos, p.Descricao, 0, temAse, _ctx.LogIP);
                // A non-positive id is turned into an exception, so it is handled like a failed
                // save and the catch looks for new sheets.
                if (idFolhaCofre <= 0)
                    throw new InvalidOperationException(
                        "SaveFolhaCofrePagamentoEncargos devolveu " + idFolhaCofre + ".");

                mensagem = GravacaoPagamento.FalhouLancamentos;
                // The operation is started before the entries and ended only after they are
                // registered; an exception in between leaves the start without its end.
                ApplicationHelper.Start_Operacao(_ctx.IdEscola, dia.Year, tipoPag, idFolhaCofre,
                    GravacaoPagamento.DescricaoOperacao, _ctx.LogIP);

                List<DTOLancamentoContaPOCExtra> extra = new List<DTOLancamentoContaPOCExtra>();
                SNCCompromissoService snc = new SNCCompromissoService();
                foreach (KeyValuePair<int, List<DTOLancamentoContaPOC>> g
                    in GravacaoPagamento.PorCompromisso(l, compromissos))
                {
                    // Builds extra entries per commitment from its group; a null result adds
                    // nothing.
                    var extraRdf = snc.CreateLancamentoPocExtra(dia.Year, g.Key, g.Value, false);
                    if (extraRdf != null)
                        extra.AddRange(extraRdf);
                }

                // Must come after the save, which supplies the id, and before registering, which
                // stores the entries with it.
                GravacaoPagamento.LigarFolha(l, idFolhaCofre);
                new ContasService().RegistarLancamentosPOC_Pagamento(
                    dia.Year, _ctx.IdEscola, l, extra, _ctx.LogIP);

                mensagem = GravacaoPagamento.FalhouFimOperacao;
                ApplicationHelper.End_Operacao(_ctx.IdEscola, dia.Year, tipoPag,
                    new List<int> { idFolhaCofre });

                // Checked against the context year _ctx.Ano, while the earlier calls use the
                // payment date's year.
                if (GravacaoPagamento.RenumeraAse(_ctx.Ano, temAse))
                {
                    mensagem = GravacaoPagamento.FalhouRenumeracaoAse;
                    new FolhaCofreSaseService().UpdateNumDocsFolhaCofreSASE(
                        _ctx.Ano, _ctx.IdEscola, dia, _ctx.LogIP);
                }

                return null;
            }
            catch (Exception e)
            {
                // Joins the RDF numbers for the trace, so the log shows which payment failed.
                string rdfs = string.Join(", ", (compromissos ?? new List<DTOEncargo>()).Select(e2 => e2.Numero_RDF));
                Trace.TraceError("Acessibilidade: pagamento na folha de cofre dos RDF " + rdfs + " (folha "
                    + idFolhaCofre + ", " + mensagem + "): " + e);
                // Only a failure in the save stage with no sheet id returned needs the lookup;
                // later stages already have a saved sheet and keep their own message.
                if (mensagem == GravacaoPagamento.FalhouFolha && idFolhaCofre <= 0)
                    mensagem = DepoisDeFalharOSave(catalogo, maiorAntes, dia, f, rdfs);
                return mensagem;
            }
        }

        /// <summary>
        /// A mensagem depois de uma falha no save da folha: procura as folhas novas desde a maior
        /// anterior e, se houver, marca a mais antiga.
        /// </summary>
        private string DepoisDeFalharOSave(CatalogoPagamentos catalogo, int maiorAntes, DateTime dia,
            FormaPagamentoVoz f, string rdfs)
        {
            List<int> folhasNovas = null;
            try
            {
                // Without a snapshot folhasNovas stays null; a failing lookup is only traced and
                // also leaves null, and both cases give FalhouFolha.
                if (maiorAntes >= 0)
                    folhasNovas = catalogo.FolhasNovas(dia.Year, maiorAntes, dia,
                        f == null ? 0 : f.IdTipoMovimento);
            }
            catch (Exception e2)
            {
                Trace.TraceError("Acessibilidade: leitura das folhas de cofre novas depois da falha no "
                    + "pagamento dos RDF " + rdfs + ": " + e2);
            }
            string mensagem = GravacaoPagamento.FalhaDoSave(folhasNovas);
            int marcar = GravacaoPagamento.FolhaAMarcar(folhasNovas);
            // Starting the operation on the oldest new sheet, with no End_Operacao, leaves it in
            // the same state as a failure after Start_Operacao in Gravar.
            if (marcar > 0)
            {
                try
                {
                    ApplicationHelper.Start_Operacao(_ctx.IdEscola, dia.Year,
                        ApplicationHelper.TipoRegistoOperacoesPrograma.Certa_Pagamento,
                        marcar, GravacaoPagamento.DescricaoOperacao, _ctx.LogIP);
                }
                catch (Exception e2)
                {
                    // A failure to mark is only traced, and the message already chosen is still
                    // returned.
                    Trace.TraceError("Acessibilidade: marcação do processamento incompleto da folha "
                        + marcar + " (RDF " + rdfs + "): " + e2);
                }
            }
            return mensagem;
        }
    }
}
