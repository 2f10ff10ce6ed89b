/*
 * Builds and saves the records for one simplified line: a needs list, a commitment and its ledger
 * entries, with or without a supplier invoice (RDF). A caller first builds both entry lists with
 * LancamentosRN and LancamentosCompromisso, checks them with ValidarLancamentos, and then passes
 * them to GravarRegisto or GravarRegistoComRDF. Each save creates the needs list through CriarRN
 * before the commitment through SaveEncargo, because the new commitment id is needed by the
 * operation log and by the entries. One instance can serve several lines of a request: every call
 * shares the context's year, school and IP, and a classification cache that is filled as rubrics
 * are looked up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.Services;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Constrói e grava o registo de <b>uma</b> linha simplificada: relação de
    /// necessidades, compromisso e lançamentos contabilísticos, com ou sem RDF.</summary>
    public class GravacaoSimplificado
    {
        /// <summary>
        /// Every service call takes the year, school id and log IP from this context, so one
        /// instance works inside a single year and school.
        /// </summary>
        private readonly ContextoOperacao _ctx;

        /// <summary>As rubricas são definitivas — cache por pedido para várias linhas.</summary>
        private readonly Dictionary<int, DTOClassificacaoEconomica> _classificacoes = new Dictionary<int, DTOClassificacaoEconomica>();

        public GravacaoSimplificado(ContextoOperacao ctx)
        {
            _ctx = ctx;
        }

        /// <summary>Item único da lista de produtos: a descrição e o valor da linha, a
        /// quantidade e o preço unitário a 1 e o IVA a zero.</summary>
        public static DTOEncargoProduto Produto(RegistoSimplificadoVoz r, int idIvaZero)
        {
            // The VAT rate is zero, so the total with VAT equals the total without it, and both
            // equal Valor.
            return new DTOEncargoProduto(
                idProduto: r.IdProdutoExistente, idFornecedor: 0, idArtigo: 0, idTipoProduto: 0, descricao: r.Descricao,
                precoVenda: r.Valor, idIva: idIvaZero, taxaIva: 0,
                quantidade: 1, totalComIva: r.Valor, aRegularizar: false,
                precoUnitSemIva: 1, totalSemIva: r.Valor,
                idIvaZero: idIvaZero, ff: "", idArtigoCompativeis: 0, dtoArtigoCompativeis: null,
                precoMedioPonderado: 0d, listaArtigosCompativeis: false);
        }

        /// <summary>O DTO do compromisso de uma linha — os campos que o registo simplificado
        /// não usa ficam a zero ou vazios.</summary>
        public static DTOEncargo Encargo(PreviaCompromissoSimplificado p, RegistoSimplificadoVoz r, string chave)
        {
            // Both dates must be empty or in yyyy-MM-dd form. Ecra turns a non-empty date into
            // screen format and throws FormatException on any other text. Valor is repeated in
            // every total position, and a null supplier name or key is stored as "". The folio
            // number is written with the invariant culture so it does not depend on the server's
            // locale.
            return new DTOEncargo(
                0, p.NumeroCompromisso,
                Ecra(p.DataCompromisso),
                p.NumeroRequisicao,
                "", 0,
                "", Ecra(p.DataRequisicao),
                "",
                p.IdFornecedor, p.Fornecedor ?? "", 0,
                0, r.Valor, 0d,
                r.Valor, r.IdFolio, r.Folio.ToString(CultureInfo.InvariantCulture),
                "", "", r.IdClassificacao,
                r.Rubrica ?? "", 0, 0,
                "", "", 0,
                "", "", "",
                r.Valor, 0d, r.Valor,
                new List<DTOEncargoCentroCusto>(), "", "",
                false, 0, 0,
                0, 0, 0,
                null, 0, chave ?? "", 0,
                "", "",
                new DTOEncargo.DTOEncargoGuiaExtraOrc(
                    "", "", "", "", "", "", "", new List<DTOEncargo.DTOEncargoGuiaExtraOrc.Rubricas>()));
        }

        /// <summary>
        /// Builds the needs-list entries by turning the line into one needs item of 1 × Valor with
        /// zero VAT, tagged with the line's classification, folio, folio type, funding source and
        /// activity. ContasRelNecessidadesService then generates the entries for that item, and the
        /// result is what GravarRegisto later hands to CriarRN.
        /// </summary>
        public List<DTOLancamentoContaPOC> LancamentosRN(RegistoSimplificadoVoz r, DateTime data, int idIvaZero)
        {
            // Throws InvalidOperationException if the rubric does not exist. Repeated ids in the
            // same instance are served from the cache.
            var c = Classificacao(r.IdClassificacao);
            var folio = new FolioService().GetDadosFolio(r.IdFolio);
            var tipoFolio = new DALContab.D_Folio(r.IdFolio).TipoFolio.ToString(CultureInfo.InvariantCulture);

            var necessidade = new DTORelacaoNecessidadesValor(
                id: 0, fkRubrica: 0, artigo: "",
                quantidade: 1,                       // o valor único entra como 1 × valor
                precoUnitario: r.Valor, ivaAplicavel: idIvaZero, aplicacaoCriterioIVA: "",
                totalSemIva: r.Valor, totalValorIva: 0,
                idClassificacao: r.IdClassificacao,  // classificação-chave da linha
                classificacao: TextoDaCombo(c),
                idFolio: r.IdFolio,                  // folio-chave da linha
                tipoFolio: tipoFolio,
                anoFolio: "",
                origemFinanciamento: folio == null ? "" : folio.Descricao_FonteFinanciamento,
                atividade: folio == null ? "" : folio.Descricao_Atividade,
                anaClassif: true, anaFolio: true, anoLetivo: "",
                criteriosObs: "", idLocalProgramadorDestino: 0,
                custeioDestino: 0, custeioDestinoValor: 0,
                criterioECustos: "", criterioEConsumos: "",
                temDespesaMaterialEscritorioLinha: false, dtoDDOT: null,
                dataUltimaATProduto: DateTime.MinValue, gedIdAT: "");

            // data.Date drops the time of day, so the entries carry only the calendar day.
            var lancs = new ContasRelNecessidadesService().CreateLancamentoPOC_RelNecessidades(
                _ctx.Ano, _ctx.IdEscola, 0, data.Date,
                new List<DTORelacaoNecessidadesValor> { necessidade }, "");

            // A null result becomes an empty list. ValidarLancamentos reports an empty list as a
            // failure to create the needs-list entries.
            return lancs ?? new List<DTOLancamentoContaPOC>();
        }

        /// <summary>Lançamentos do compromisso de uma linha, com o produto único de IVA a zero.</summary>
        public List<DTOLancamentoContaPOC> LancamentosCompromisso(
            PreviaCompromissoSimplificado p,
            RegistoSimplificadoVoz r,
            DateTime data)
        {
            var c = Classificacao(r.IdClassificacao);
            // Unlike LancamentosRN, this method fetches the zero-VAT id itself instead of taking
            // it from the caller.
            var idIvaZero = new IvaService().GetPKIva_ValorZero();
            // The totals assume no VAT: both the total without VAT and the total with VAT are
            // Valor, and the VAT total is 0.
            var rn = new PreviaCompromissoRN
            {
                IdFornecedor = p.IdFornecedor,
                Fornecedor = p.Fornecedor,
                NumeroCompromisso = p.NumeroCompromisso,
                IdFolio = r.IdFolio,
                Folio = r.Folio,
                IdClassificacao = r.IdClassificacao,
                Rubrica = r.Rubrica,
                TotalSemIva = r.Valor,
                TotalIva = 0,
                TotalComIva = r.Valor
            };
            var produtos = new List<DTOEncargoProduto> { Produto(r, idIvaZero) };

            // The rubric's economic classification, alinea and sub-alinea are converted for the
            // context year before GravacaoCompromisso builds the entries.
            return new GravacaoCompromisso(_ctx).CriarLancamentos(
                rn,
                RegrasCompromisso.ClassificacaoParaLancamentos(c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, _ctx.Ano),
                produtos,
                data.Date);
        }

        /// <summary>Confere os lançamentos antes de gravar: em cada plano (RN e compromisso) o
        /// débito e o crédito batem com o valor do registo, e as contas são válidas no ano.</summary>
        public List<string> ValidarLancamentos(List<DTOLancamentoContaPOC> rn, List<DTOLancamentoContaPOC> compromisso, double valor)
        {
            // Errors come back as user-facing messages, and an empty list means the entries may be
            // saved.
            var erros = new List<string>();

            if (rn == null || rn.Count == 0)
            {
                erros.Add("Não foi possível criar os lançamentos da relação de necessidades.");
            }
            if (compromisso == null || compromisso.Count == 0)
            {
                erros.Add("Não foi possível criar os lançamentos do compromisso.");
            }
            // Returns early so the sums below never run on a null or empty list.
            if (erros.Count > 0)
            {
                return erros;
            }

            // Each plan must balance on its own and match the record value after rounding to 2
            // places. For example, with valor 100.004 the target is 100.00: RN debits 60 + 40 and
            // credit 100 pass. If the commitment has debit 100 and credit 99.99, a single error is
            // returned at once and account validity is not checked.
            foreach (var lista in new[] { rn, compromisso })
            {
                var totalDebito = UtilService.Arredonda(lista.Sum(l => l._ValorDebito), 2);
                var totalCredito = UtilService.Arredonda(lista.Sum(l => l._ValorCredito), 2);
                if (totalDebito != totalCredito || totalDebito != UtilService.Arredonda(valor, 2))
                {
                    erros.Add("O Valor Total da Fatura não coincide com os valores da Conta SNC");
                    return erros;
                }
            }

            // Accounts from both plans are checked together in one call. A null answer is treated
            // as no invalid accounts.
            var invalidas = new ValidacaoService().CheckContasPocValidas(
                _ctx.Ano, rn.Concat(compromisso).Select(l => l._ContaPOC).ToList()) ?? new List<string>();
            if (invalidas.Count > 0)
            {
                erros.Add("Contas Inválidas: " + string.Join(", ", invalidas));
            }

            return erros;
        }

        /// <summary>Grava <b>uma</b> relação e o compromisso de uma linha: relação de
        /// necessidades, encargo, log do número do compromisso, log de operação e
        /// lançamentos contabilísticos do compromisso. Devolve o id do compromisso.</summary>
        public int GravarRegisto(PreviaCompromissoSimplificado p, RegistoSimplificadoVoz r, string chave,
            int idIvaZero, List<DTOLancamentoContaPOC> lancRN, List<DTOLancamentoContaPOC> lancComp,
            int? ultimoParaLog, out int numeroRN)
        {
            // The needs list is created first and its number goes out through numeroRN. The
            // commitment id from SaveEncargo is then used for the operation log and the entries'
            // link. Only lancComp is saved here; lancRN is consumed by CriarRN.
            var dto = Encargo(p, r, chave);
            var produtos = new List<DTOEncargoProduto> { Produto(r, idIvaZero) };

            numeroRN = CriarRN(p, r, produtos, lancRN);
            var idCompromisso = SaveEncargo(dto, produtos, ultimoParaLog);

            // log da operação
            ApplicationHelper.Start_Operacao(_ctx.IdEscola, _ctx.Ano,
                ApplicationHelper.TipoRegistoOperacoesPrograma.Compromisso, idCompromisso,
                "COMPROMISSOS SIMPLIFICADO", _ctx.LogIP);

            // Every commitment entry is changed in place to carry the movement description and the
            // new commitment id before it is saved.
            var descricao = RegrasCompromisso.DescricaoMovimento(p.NumeroCompromisso, p.Fornecedor);
            foreach (var l in lancComp)
            {
                l._DescricaoLancamento = descricao;
                l._FKEncargo = idCompromisso;
            }

            // The list is passed by ref, so after this call lancComp is whatever the service
            // leaves in it.
            new ContasService().SaveLancamentoPOC(_ctx.IdEscola, _ctx.Ano, ref lancComp,
                true, _ctx.LogIP, null);

            // Closes the operation opened before the entries were saved, listing the new
            // commitment id.
            ApplicationHelper.End_Operacao(_ctx.IdEscola, _ctx.Ano,
                ApplicationHelper.TipoRegistoOperacoesPrograma.Compromisso, new List<int> { idCompromisso });

            return idCompromisso;
        }

        /// <summary>Grava uma linha com o seu RDF: conta do fornecedor, relação de necessidades,
        /// compromisso preenchido com o RDF e, depois do encargo, o RDF e os seus lançamentos.
        /// <paramref name="passo"/> descreve o ponto da gravação em curso. Devolve o id do compromisso.</summary>
        public int GravarRegistoComRDF(
            PreviaCompromissoSimplificado p, RegistoSimplificadoVoz r, string chave, int idIvaZero,
            List<DTOLancamentoContaPOC> lancRN, PreparadoRDF preparado, PreviaRDF rdf,
            int? ultimoParaLog, out int numeroRN, ref string passo)
        {
            // numeroRN is out and therefore written directly into the caller's variable, so a
            // failure before CriarRN leaves the caller with 0.
            numeroRN = 0;
            var gravacaoRDF = new GravacaoRDF(_ctx);

            // passo is updated before each stage so that a caller catching an exception can tell
            // how far saving got. The last message states that the record exists but its entries
            // may be incomplete.
            passo = "não foi possível criar a conta do fornecedor";
            // The folio is fetched up front. A null result only turns the activity description
            // passed below into "".
            var folio = new FolioService().GetDadosFolio(r.IdFolio);
            // The supplier account is created from the RDF entries before the needs list or the
            // commitment is written.
            gravacaoRDF.CriarContaFornecedor(preparado.Lancamentos, p.Fornecedor);

            passo = "ocorreu um erro ao gravar";
            var dto = Encargo(p, r, chave);
            var produtos = new List<DTOEncargoProduto> { Produto(r, idIvaZero) };

            numeroRN = CriarRN(p, r, produtos, lancRN);
            // The DTO and the products are filled with the RDF data before saving, so the
            // commitment is stored with the invoice already in it.
            GravacaoRDF.PreencherEncargo(dto, produtos, rdf);
            var idCompromisso = SaveEncargo(dto, produtos, ultimoParaLog);

            passo = "o registo ficou gravado com o RDF, mas os lançamentos não ficaram todos gravados";
            // passo is passed by ref so that the RDF saving can refine the message for the stage
            // where it fails.
            gravacaoRDF.GravarDepoisDoEncargoSimplificado(idCompromisso, dto, produtos, rdf,
                preparado.Lancamentos, preparado.Lancamentos9, preparado.Analitica, false,
                folio == null ? "" : folio.Descricao_Atividade, ref passo);

            return idCompromisso;
        }

        #region --- auxiliares

        /// <summary>Cria a «Relação de Necessidades» de um registo só. Devolve o número
        /// atribuído à relação.</summary>
        private int CriarRN(PreviaCompromissoSimplificado p, RegistoSimplificadoVoz r,
            List<DTOEncargoProduto> produtos, List<DTOLancamentoContaPOC> lancRN)
        {
            // A positive NumeroCabimentoFixo is passed on as the alternative classification, and 0
            // or a negative value becomes null. For example, 0 becomes null and 57 becomes 57.
            int? idClassifAlternativa = p.NumeroCabimentoFixo > 0 ? p.NumeroCabimentoFixo : null;

            var rn = new RelacaoNecessidadesService();
            // Unlike Ecra, an empty request date is not accepted here: anything other than
            // yyyy-MM-dd throws FormatException before the needs list is created.
            rn.CreateRelacaoNecessidadesEncargoSimplificado(
                produtos, lancRN, r.IdClassificacao, r.IdFolio, r.IdRequisitante,
                DateTime.ParseExact(p.DataRequisicao, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                _ctx.IdEscola, _ctx.Ano, _ctx.LogIP, idClassifAlternativa);

            // The create call returns nothing, so the number is read back as the year's latest
            // relation number right after creation.
            return rn.GetUltimoNumeroRelacao(_ctx.Ano);
        }

        /// <summary>Grava o encargo (e compromisso) e, havendo, o registo do número do compromisso.</summary>
        private int SaveEncargo(DTOEncargo dto, List<DTOEncargoProduto> produtos,
            int? ultimoParaLog)
        {
            // The commitment is saved without cost centres, since an empty list is passed.
            var idCompromisso = new EncargosService().SaveEncargo(dto, produtos, new List<DTOEncargoCentroCusto>(),
                _ctx.IdEscola, _ctx.Ano, null, _ctx.LogIP);

            // The commitment-number log is written only when the caller supplies a previous
            // number.
            if (ultimoParaLog.HasValue)
            {
                new EncargosServiceNew().SaveLogNumeroCompromisso(_ctx.Ano, idCompromisso, 0,
                    ultimoParaLog.Value, dto.Numero_Compromisso, _ctx.LogIP);
            }
            return idCompromisso;
        }

        /// <summary>
        /// Looks the rubric up once per instance and caches it. Only found rubrics are cached, so
        /// an unknown id is queried again and throws again on every call.
        /// </summary>
        private DTOClassificacaoEconomica Classificacao(int idClassificacao)
        {
            if (!_classificacoes.TryGetValue(idClassificacao, out var c))
            {
                var lista = new ClassificacaoEconomicaService().GetClassificacoesEconomicas(new List<int> { idClassificacao });
                c = (lista ?? new List<DTOClassificacaoEconomica>()).FirstOrDefault();
                if (c == null)
                {
                    throw new InvalidOperationException("Rubrica inexistente: " + idClassificacao);
                }
                _classificacoes[idClassificacao] = c;
            }
            return c;
        }
        /// <summary>Texto da combo das linhas da RN — ver RegrasCompromisso.ClassificacaoDaCombo.</summary>
        private string TextoDaCombo(DTOClassificacaoEconomica c)
        {
            return RegrasCompromisso.ClassificacaoDaCombo(c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, _ctx.Ano);
        }

        /// <summary>Data ISO da linha → formato do ecrã; vazia fica vazia.</summary>
        private static string Ecra(string dataVoz)
        {
            // Whitespace-only input is treated as empty and returns "". Any other text must be
            // yyyy-MM-dd.
            return string.IsNullOrWhiteSpace(dataVoz)
                ? ""
                : RegrasRN.DataEcra(DateTime.ParseExact(dataVoz, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
