/*
 * Balances of the budget accounts for a budget line (débitos − créditos): the saved entries of the
 * line in the LancamentoConta table plus the entries the line still holds unsaved; and what a
 * fólio's rubrica still has for new cabimentos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class SNCOrcamentoService
    {
        public const string Saldo021Negativo = "O orçamento inicial da rubrica (saldo da conta 021) não pode ficar negativo.";

        /// <summary>
        /// O saldo da conta 024 antes dos cabimentos: o que dela saiu para a 025 (e seguiu para a 026 a
        /// 028) volta a contar, pois o disponível tira os cabimentos à parte.
        /// </summary>
        public double GetSaldoConta024_ParaGravarOrcDesp(DTOOrcamentoLinha linha)
        {
            return Saldo(linha, "024") + OrcamentoService.SaldoContas(linha.PK_OrcamentoLinha, "025", "028");
        }

        public List<string> CheckSaldoConta021_ParaGravarOrcDesp(DTOOrcamentoLinha linha)
        {
            return Saldo(linha, "021") > 0 ? new List<string> { Saldo021Negativo } : new List<string>();
        }

        /// <summary>
        /// O saldo da conta 024 da linha do orçamento do fólio e rubrica: o orçamento sem os cabimentos já
        /// lançados, que são os das linhas de RN autorizadas.
        /// </summary>
        public double GetValorDisponivelParaCabimento_OrcDesp(int idEscola, int ano, int idClassificacao, int idFolio, bool temAse)
        {
            return OrcamentoService.SaldoContas(new OrcamentoService().GetPKOrcamentoLinha(idEscola, ano, idFolio, idClassificacao), "024", "024");
        }

        /// <summary>Junta aos lançamentos gravados os que os anulam, com a data indicada.</summary>
        public void AnulaMovimentosOrcExistentes_NovosRegistos(List<DTOLancamentoContaPOC> lancamentos, DateTime data)
        {
            lancamentos.AddRange(lancamentos.Where(l => l._PKLancamentoConta > 0).ToList().Select(l => new DTOLancamentoContaPOC
            {
                _ContaPOC = l._ContaPOC, _ValorDebito = l._ValorCredito, _ValorCredito = l._ValorDebito, _CodigoTipoLancamento = l._CodigoTipoLancamento,
                _DescricaoLancamento = "Anulação: " + l._DescricaoLancamento, _DataLancamento = data
            }));
        }

        /// <summary>Os lançamentos da linha ainda por gravar.</summary>
        public static IEnumerable<DTOLancamentoContaPOC> PorGravar(DTOOrcamentoLinha linha)
        {
            return new[] { linha._RegistosPOCInicial, linha._RegistoPOCReforco, linha._RegistoPOCAnulacao,
                    linha._RegistoPOCCreditosEspeciais, linha._RegistoPOCDotacoesRetCativos, linha._RegistoPOCDotacoesRetDescativos }
                .Where(l => l != null).SelectMany(l => l).Where(l => l._PKLancamentoConta <= 0);
        }

        /// <summary>Grava um lançamento na linha do orçamento (e na RN, quando idRelacaoNecessidades é positivo); devolve a sua chave.</summary>
        public static int GravarLancamento(int idEscola, int ano, DTOLancamentoContaPOC l, int idOrcamentoLinha, int idRelacaoNecessidades)
        {
            return Convert.ToInt32(DB.Valor("INSERT INTO LancamentoConta (FK_Escola, Ano, Data, ContaPOC, FK_OrcamentoLinha, ValorDebito, ValorCredito, CodigoTipoLancamento, Descricao, FK_RelacaoNecessidades, FK_Encargo, NumeroLancamento, FK_FolhaCofre) "
                    + "VALUES (@escola, @ano, @data, @conta, @linha, @debito, @credito, @tipo, @descricao, @rn, @encargo, @numero, @folha); SELECT last_insert_rowid()",
                ("@escola", idEscola), ("@ano", ano), ("@data", l._DataLancamento.ToString("yyyy-MM-dd")), ("@conta", l._ContaPOC), ("@linha", idOrcamentoLinha),
                ("@debito", l._ValorDebito), ("@credito", l._ValorCredito), ("@tipo", l._CodigoTipoLancamento ?? ""), ("@descricao", l._DescricaoLancamento ?? ""), ("@rn", idRelacaoNecessidades),
                ("@encargo", l._FKEncargo), ("@numero", l._NumeroLancamento), ("@folha", l._FKFolhaCofre)));
        }

        public static double Saldo(DTOOrcamentoLinha linha, string conta)
        {
            double gravado = Convert.ToDouble(DB.Valor("SELECT COALESCE(SUM(ValorDebito - ValorCredito), 0) FROM LancamentoConta WHERE FK_OrcamentoLinha = @linha AND ContaPOC LIKE @conta",
                ("@linha", linha.PK_OrcamentoLinha), ("@conta", conta + "%")));
            return gravado + PorGravar(linha).Where(l => (l._ContaPOC ?? "").StartsWith(conta)).Sum(l => l._ValorDebito - l._ValorCredito);
        }
    }
}
