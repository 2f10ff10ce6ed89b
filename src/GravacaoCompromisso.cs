/*
 * Builds and saves a commitment from its preview: the commitment record with its products, and
 * its ledger entries, each product's total with VAT debited to 026 (compromissos) and credited to
 * 025 (cabimentos) on the budget line of the commitment's folio and rubric. The entries are built
 * and checked before anything is written, so Gravar saves only what was validated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.Services;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Grava um compromisso: o encargo, os seus produtos e os lançamentos 026/025.</summary>
    public class GravacaoCompromisso
    {
        public const string TipoCompromisso = "COMP";

        private readonly ContextoOperacao _ctx;

        public GravacaoCompromisso(ContextoOperacao ctx)
        {
            _ctx = ctx;
        }

        /// <summary>O DTO do compromisso da prévia, por gravar (chave 0), com as datas no formato do ecrã.</summary>
        public DTOEncargo Encargo(PreviaCompromissoRN p)
        {
            return new DTOEncargo
            {
                Numero_Compromisso = p.NumeroCompromisso, Data_Compromisso = Ecra(p.DataCompromisso),
                Numero_Requisicao = p.NumeroRequisicao, Data_Requisicao = Ecra(p.DataRequisicao),
                FK_Fornecedor = p.IdFornecedor, Nome_Fornecedor = p.Fornecedor ?? "",
                Valor_TotalSemIva = p.TotalSemIva, Valor_Iva = p.TotalIva, Valor_TotalComIva = p.TotalComIva,
                FK_Folio = p.IdFolio, Numero_Folio = p.Folio.ToString(), FK_ClassificacaoEconomica = p.IdClassificacao,
                Classificacao_Economica = p.Rubrica ?? "", Data_RDF = "", Numero_Fatura = "", Data_Fatura = "",
                Data_AutorizacaoPag = "", Data_Pagamento = "", _KeyEncargoSimplificado = ""
            };
        }

        /// <summary>Os produtos do compromisso, cada um ligado à linha da RN de onde vem.</summary>
        public List<DTOEncargoProduto> Produtos(List<LinhaCompromissoVoz> linhas)
        {
            return linhas.Select(l => new DTOEncargoProduto
            {
                FK_Produto = l.IdProduto, FK_RelacaoNecessidadesValor = l.IdLinhaRN, Nome_Produto = l.Produto,
                FK_Iva = l.IdIva, Valor_Iva = l.TaxaIva, Quantidade_Requisitada = l.Quantidade,
                Preco_SemIva = l.TotalSemIva, Valor_TotalComIva = l.TotalComIva
            }).ToList();
        }

        /// <summary>Por produto, o total com IVA a débito de 026 e a crédito de 025, na linha do orçamento do fólio e rubrica.</summary>
        public List<DTOLancamentoContaPOC> CriarLancamentos(PreviaCompromissoRN p, string classificacao, List<DTOEncargoProduto> produtos, DateTime data)
        {
            int linha = new OrcamentoService().GetPKOrcamentoLinha(_ctx.IdEscola, _ctx.Ano, p.IdFolio, p.IdClassificacao);
            string descricao = RegrasCompromisso.DescricaoLancamentos(p.NumeroCompromisso, p.Fornecedor) + " " + classificacao;
            var lancamentos = new List<DTOLancamentoContaPOC>();
            foreach (var produto in produtos.Where(x => x.Valor_TotalComIva != 0))
                ContasService.AcrescentarPar(lancamentos, "026", "025", produto.Valor_TotalComIva, TipoCompromisso, 0, linha, data, descricao);
            return lancamentos;
        }

        /// <summary>
        /// Os lançamentos batem com o total, estão numa linha do orçamento da rubrica e as contas
        /// existem no plano; cada falha é uma mensagem.
        /// </summary>
        public List<string> ValidarLancamentos(List<DTOLancamentoContaPOC> lancamentos, double total, int idClassificacao, string classificacaoCombo)
        {
            var erros = new List<string>();
            double debito = UtilService.Arredonda(lancamentos.Sum(l => l._ValorDebito), 2);
            double credito = UtilService.Arredonda(lancamentos.Sum(l => l._ValorCredito), 2);
            if (lancamentos.Count == 0 || debito != credito || debito != UtilService.Arredonda(total, 2))
                erros.Add(RegrasRDF.TotalFatura);
            if (lancamentos.Any(l => l._FKOrcamentoLinha <= 0))
                erros.Add("A rubrica " + classificacaoCombo + " não está no orçamento do fólio.");
            var invalidas = new ValidacaoService().CheckContasPocValidas(_ctx.Ano, lancamentos.Select(l => l._ContaPOC).ToList());
            if (invalidas.Count > 0)
                erros.Add("Contas Inválidas: " + string.Join(", ", invalidas));
            return erros;
        }

        /// <summary>
        /// Grava o compromisso, os produtos e os lançamentos, com o registo da operação; um número
        /// fora da sequência fica no registo do número do compromisso. Devolve a chave do compromisso.
        /// </summary>
        public int Gravar(DTOEncargo encargo, List<DTOEncargoProduto> produtos, List<DTOLancamentoContaPOC> lancamentos, string fornecedor, int? fixo)
        {
            int id = new EncargosService().SaveEncargo(encargo, produtos, new List<DTOEncargoCentroCusto>(), _ctx.IdEscola, _ctx.Ano, null, _ctx.LogIP);
            if (fixo.HasValue)
                new EncargosServiceNew().SaveLogNumeroCompromisso(_ctx.Ano, id, 0, fixo.Value, encargo.Numero_Compromisso, _ctx.LogIP);
            ApplicationHelper.Start_Operacao(_ctx.IdEscola, _ctx.Ano, ApplicationHelper.TipoRegistoOperacoesPrograma.Compromisso, id, "COMPROMISSOS", _ctx.LogIP);
            string descricao = RegrasCompromisso.DescricaoMovimento(encargo.Numero_Compromisso, fornecedor);
            foreach (var l in lancamentos)
            {
                l._DescricaoLancamento = descricao;
                l._FKEncargo = id;
            }
            new ContasService().SaveLancamentoPOC(_ctx.IdEscola, _ctx.Ano, ref lancamentos, true, _ctx.LogIP, null);
            ApplicationHelper.End_Operacao(_ctx.IdEscola, _ctx.Ano, ApplicationHelper.TipoRegistoOperacoesPrograma.Compromisso, new List<int> { id });
            return id;
        }

        /// <summary>Data da prévia (yyyy-MM-dd) no formato do ecrã.</summary>
        public static string Ecra(string dataVoz)
        {
            return string.IsNullOrWhiteSpace(dataVoz) ? "" : RegrasRN.DataEcra(UtilService.CDateMinha(dataVoz));
        }
    }
}
