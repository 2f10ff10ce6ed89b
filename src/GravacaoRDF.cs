/*
 * Builds, checks and saves the ledger entries of an expense document (RDF) for a commitment. The
 * document posts two movements: the expense itself (type RDF), the chosen 6, 3 or 4 account
 * debited and the supplier's 2211 account credited, and the obligation in the budget (type
 * RDFRELNEC), 027 debited and 026 credited on the commitment's budget line. A commitment whose
 * entries are not saved yet (a new one) also gets its 026/025 entries; when the document carries
 * another value than the requisition, the saved commitment entries are annulled and remade. With a
 * 6 account, the analytic split is posted on the class 9 accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Os lançamentos do RDF e a sua gravação, com o compromisso preenchido com o documento.</summary>
    public class GravacaoRDF
    {
        public const string TipoRDF = "RDF";
        public const string TipoObrigacao = "RDFRELNEC";
        public const string TipoAnalitica = "ANALITICA";
        public const string FalhaContaFornecedor = "não foi possível criar a conta do fornecedor";

        private readonly ContextoOperacao _ctx;

        public GravacaoRDF(ContextoOperacao ctx)
        {
            _ctx = ctx;
        }

        /// <summary>
        /// Os lançamentos do RDF na data do documento. anular diz se os lançamentos da requisição
        /// guardados são anulados e refeitos com o novo valor.
        /// </summary>
        public List<DTOLancamentoContaPOC> CriarLancamentos(DTOEncargo enc, PreviaRDF p, string classificacao,
            List<DTOLancamentoContaPOC> guardados, out bool anular, bool simplificado)
        {
            DateTime data = UtilService.CDateMinha(p.DataRDF);
            int linha = new OrcamentoService().GetPKOrcamentoLinha(_ctx.IdEscola, _ctx.Ano, enc.FK_Folio, enc.FK_ClassificacaoEconomica);
            double total = UtilService.Arredonda(p.TotalComIva, 2);
            string conta = PreparacaoRDF.SemPontos(p.Conta);
            var gerados = new List<DTOLancamentoContaPOC>();
            ContasService.AcrescentarPar(gerados, conta, ContasService.ContaDoFornecedor(enc.FK_Fornecedor), total, TipoRDF, 1, 0, data);
            ContasService.AcrescentarPar(gerados, "027", "026", total, TipoObrigacao, 2, linha, data);

            var compromisso = ContasService.GetLancamentosSemAnulacoes(guardados)
                .FindAll(x => x._CodigoTipoLancamento == GravacaoCompromisso.TipoCompromisso && x._PKLancamentoConta > 0);
            anular = RegrasRDF.JuntarGuardados(gerados, guardados, total, p.ValorRequisicao);
            if (compromisso.Count > 0 && p.OutroValor && total != UtilService.Arredonda(p.ValorRequisicao, 2))
            {
                anular = true;
                gerados.AddRange(compromisso.Select(x => new DTOLancamentoContaPOC
                {
                    _ContaPOC = x._ContaPOC, _ValorDebito = x._ValorCredito, _ValorCredito = x._ValorDebito, _CodigoTipoLancamento = x._CodigoTipoLancamento,
                    _DescricaoLancamento = "Anulação: " + x._DescricaoLancamento, _DataLancamento = data, _FKOrcamentoLinha = x._FKOrcamentoLinha, _NumeroLancamento = 3
                }));
            }
            if (compromisso.Count == 0 || anular)
                ContasService.AcrescentarPar(gerados, "026", "025", total, GravacaoCompromisso.TipoCompromisso, 4, linha, data);
            RegrasRDF.AcertarDatasEDescricoes(gerados, data, RegrasRDF.DescricaoMovimento(p.NumeroRDF, p.Fornecedor) + " " + classificacao);
            return gerados;
        }

        /// <summary>A conta do fornecedor dos lançamentos: a creditada na 22; vazia quando não há.</summary>
        public static string ContaFornecedor(List<DTOLancamentoContaPOC> lancamentos)
        {
            var l = lancamentos.FirstOrDefault(x => (x._ContaPOC ?? "").StartsWith("22", StringComparison.Ordinal) && x._ValorCredito > 0);
            return l == null ? "" : l._ContaPOC;
        }

        /// <summary>A analítica: o custo de cada linha a débito da sua conta e a crédito da conta refletida.</summary>
        public List<DTOLancamentoContaPOC> LancamentosAnalitica(List<DTOLancamentoContaPOC> lancamentos, List<LinhaAnaliticaVoz> analitica,
            string descricao, int idEncargo)
        {
            DateTime data = lancamentos.Count == 0 ? DateTime.Today : lancamentos[0]._DataLancamento;
            var l9 = new List<DTOLancamentoContaPOC>();
            foreach (var l in AnaliticaRDF.Repartir(PreparacaoRDF.ValorConta6(lancamentos), analitica).Where(x => x.Custo != 0))
                ContasService.AcrescentarPar(l9, l.ContaAnalitica, l.ContaRefletida, l.Custo, TipoAnalitica, 5, 0, data);
            l9.ForEach(x => { x._FKEncargo = idEncargo; x._DescricaoLancamento = descricao; });
            return l9;
        }

        /// <summary>
        /// As somas do RDF, a rubrica no orçamento do fólio e as contas no plano (a do fornecedor
        /// cria-se ao gravar); um compromisso gravado não pode ter já um RDF lançado.
        /// </summary>
        public List<string> ValidarLancamentos(List<DTOLancamentoContaPOC> lancamentos, List<DTOLancamentoContaPOC> lancamentos9, double total,
            int idClassificacao, string classificacaoCombo, int idEncargo)
        {
            var erros = RegrasRDF.ValidarSomas(lancamentos, lancamentos9, total);
            if (lancamentos.Any(l => l._ContaPOC.StartsWith("0", StringComparison.Ordinal) && l._FKOrcamentoLinha <= 0))
                erros.Add("A rubrica " + classificacaoCombo + " não está no orçamento do fólio.");
            var invalidas = new ValidacaoService().CheckContasPocValidas(_ctx.Ano, lancamentos
                .Where(l => !l._ContaPOC.StartsWith("22", StringComparison.Ordinal)).Select(l => l._ContaPOC).ToList());
            if (invalidas.Count > 0)
                erros.Add("Contas Inválidas: " + string.Join(", ", invalidas));
            if (idEncargo > 0 && new ContasService().GetLancamentoContaPOC_Encargos(idEncargo, _ctx.Ano).Any(l => l._CodigoTipoLancamento == TipoRDF))
                erros.Add(RegrasRDF.JaTemRDF);
            return erros;
        }

        /// <summary>Cria no plano, quando falta, a conta creditada ao fornecedor nos lançamentos.</summary>
        public void CriarContaFornecedor(List<DTOLancamentoContaPOC> lancamentos, string fornecedor)
        {
            string conta = ContaFornecedor(lancamentos);
            if (conta != "")
                new ContasService().CriarConta(conta, (fornecedor ?? "").Trim());
        }

        /// <summary>O compromisso com o número, a data e a fatura do RDF, e o seu total.</summary>
        public static void PreencherEncargo(DTOEncargo dto, List<DTOEncargoProduto> produtos, PreviaRDF rdf)
        {
            dto.Numero_RDF = rdf.NumeroRDF;
            dto.Data_RDF = GravacaoCompromisso.Ecra(rdf.DataRDF);
            dto.Numero_Fatura = rdf.NumeroFatura ?? "";
            dto.Data_Fatura = GravacaoCompromisso.Ecra(rdf.DataFatura);
            dto.Valor_TotalComIva = rdf.TotalComIva;
        }

        /// <summary>O RDF de um compromisso gravado; devolve null ou a falha.</summary>
        public string Gravar(DTOEncargo encargo, List<DTOEncargoProduto> produtos, PreviaRDF rdf, List<DTOLancamentoContaPOC> lancamentos,
            List<DTOLancamentoContaPOC> lancamentos9, List<LinhaAnaliticaVoz> analitica, bool anular)
        {
            string falha = GravarRegistoSimplificado(encargo, produtos, rdf, lancamentos, lancamentos9, analitica, anular);
            return falha == null ? null : falha == FalhaContaFornecedor
                ? "Não foi possível criar a conta do fornecedor; o RDF não ficou gravado." : "O RDF não ficou gravado: " + falha + ".";
        }

        /// <summary>O RDF de um registo do compromisso simplificado; devolve null ou o passo em que falhou.</summary>
        public string GravarRegistoSimplificado(DTOEncargo encargo, List<DTOEncargoProduto> produtos, PreviaRDF rdf, List<DTOLancamentoContaPOC> lancamentos,
            List<DTOLancamentoContaPOC> lancamentos9, List<LinhaAnaliticaVoz> analitica, bool anular)
        {
            string passo = FalhaContaFornecedor;
            try
            {
                CriarContaFornecedor(lancamentos, encargo.Nome_Fornecedor);
                passo = "ocorreu um erro ao gravar";
                PreencherEncargo(encargo, produtos, rdf);
                new EncargosService().SaveEncargo(encargo, produtos, new List<DTOEncargoCentroCusto>(), _ctx.IdEscola, _ctx.Ano, null, _ctx.LogIP);
                passo = "o RDF ficou gravado, mas os lançamentos não ficaram todos gravados";
                GravarDepoisDoEncargoSimplificado(encargo.PK_Encargo, encargo, produtos, rdf, lancamentos, lancamentos9, analitica, anular, "", ref passo);
                return null;
            }
            catch (Exception)
            {
                return passo;
            }
        }

        /// <summary>
        /// Um compromisso novo com o seu RDF: o compromisso preenchido com o documento e os
        /// lançamentos; devolve null ou a falha, e a chave do compromisso.
        /// </summary>
        public string GravarNovo(DTOEncargo encargo, List<DTOEncargoProduto> produtos, PreviaRDF rdf, List<DTOLancamentoContaPOC> lancamentos,
            List<DTOLancamentoContaPOC> lancamentos9, List<LinhaAnaliticaVoz> analitica, int? fixo, out int id)
        {
            // The same steps as a record's RDF; SaveEncargo gives the new commitment its key.
            string falha = GravarRegistoSimplificado(encargo, produtos, rdf, lancamentos, lancamentos9, analitica, false);
            id = encargo.PK_Encargo;
            if (id > 0 && fixo.HasValue)
                new EncargosServiceNew().SaveLogNumeroCompromisso(_ctx.Ano, id, 0, fixo.Value, encargo.Numero_Compromisso, _ctx.LogIP);
            if (falha == null)
                return null;
            if (falha == FalhaContaFornecedor)
                return "Não foi possível criar a conta do fornecedor; o compromisso não ficou gravado.";
            return id > 0 ? "O compromisso ficou gravado com o RDF, mas os lançamentos não ficaram todos gravados." : "O compromisso não ficou gravado.";
        }

        /// <summary>Grava os lançamentos do RDF e da analítica, já com o compromisso gravado.</summary>
        public void GravarDepoisDoEncargoSimplificado(int idEncargo, DTOEncargo dto, List<DTOEncargoProduto> produtos, PreviaRDF rdf,
            List<DTOLancamentoContaPOC> lancamentos, List<DTOLancamentoContaPOC> lancamentos9, List<LinhaAnaliticaVoz> analitica,
            bool anular, string atividade, ref string passo)
        {
            var todos = lancamentos.Concat(lancamentos9).ToList();
            todos.ForEach(l => l._FKEncargo = idEncargo);
            new ContasService().SaveLancamentoPOC(_ctx.IdEscola, _ctx.Ano, ref todos, true, _ctx.LogIP, null);
        }
    }
}
