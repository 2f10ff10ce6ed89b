/*
 * The ledger entries of the commitments (table LancamentoConta, by FK_Encargo) and the chart of
 * accounts (PlanoContas). An annulment is an entry whose description is "Anulação: " followed by
 * the description of the entry it reverses, with debit and credit swapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class ContasService
    {
        public const string PrefixoAnulacao = "Anulação: ";

        /// <summary>Os lançamentos gravados do compromisso no ano.</summary>
        public List<DTOLancamentoContaPOC> GetLancamentoContaPOC_Encargos(int pkEncargo, int ano)
        {
            return DB.Lista("SELECT PK_LancamentoConta, ContaPOC, Descricao, ValorDebito, ValorCredito, CodigoTipoLancamento, Data, FK_OrcamentoLinha, NumeroLancamento FROM LancamentoConta "
                    + "WHERE FK_Encargo = @pk AND Ano = @ano ORDER BY PK_LancamentoConta",
                r => new DTOLancamentoContaPOC
                {
                    _PKLancamentoConta = r.GetInt32(0), _ContaPOC = r.GetString(1), _DescricaoLancamento = r.GetString(2), _ValorDebito = r.GetDouble(3),
                    _ValorCredito = r.GetDouble(4), _CodigoTipoLancamento = r.GetString(5), _DataLancamento = UtilService.CDateMinha(r.GetString(6)),
                    _FKOrcamentoLinha = r.GetInt32(7), _FKEncargo = pkEncargo, _NumeroLancamento = r.GetInt32(8)
                },
                ("@pk", pkEncargo), ("@ano", ano));
        }

        /// <summary>Os lançamentos sem as anulações e sem os lançamentos que elas anulam.</summary>
        public static List<DTOLancamentoContaPOC> GetLancamentosSemAnulacoes(List<DTOLancamentoContaPOC> lancamentos)
        {
            var restantes = new List<DTOLancamentoContaPOC>(lancamentos ?? new List<DTOLancamentoContaPOC>());
            foreach (var anulacao in restantes.Where(l => (l._DescricaoLancamento ?? "").StartsWith(PrefixoAnulacao, StringComparison.Ordinal)).ToList())
            {
                var anulado = restantes.FirstOrDefault(l => l != anulacao && l._ContaPOC == anulacao._ContaPOC && l._ValorDebito == anulacao._ValorCredito
                    && l._ValorCredito == anulacao._ValorDebito && PrefixoAnulacao + l._DescricaoLancamento == anulacao._DescricaoLancamento);
                restantes.Remove(anulacao);
                if (anulado != null) restantes.Remove(anulado);
            }
            return restantes;
        }

        /// <summary>Grava os lançamentos ainda sem chave; cada um fica com a sua.</summary>
        public void SaveLancamentoPOC(int idEscola, int ano, ref List<DTOLancamentoContaPOC> lancamentos, bool validar, string logIP, object transacao)
        {
            foreach (var l in lancamentos.Where(l => l._PKLancamentoConta <= 0))
                l._PKLancamentoConta = SNCOrcamentoService.GravarLancamento(idEscola, ano, l, l._FKOrcamentoLinha, 0);
        }

        /// <summary>Grava os lançamentos de um pagamento e os orçamentais que os acompanham, todos na folha do cofre dos primeiros.</summary>
        public void RegistarLancamentosPOC_Pagamento(int ano, int idEscola, List<DTOLancamentoContaPOC> lancamentos, List<DTOLancamentoContaPOCExtra> extra, string logIP)
        {
            var todos = lancamentos.Concat(extra).ToList();
            extra.ForEach(x => x._FKFolhaCofre = lancamentos.Count == 0 ? 0 : lancamentos[0]._FKFolhaCofre);
            SaveLancamentoPOC(idEscola, ano, ref todos, true, logIP, null);
        }

        /// <summary>Acrescenta um movimento de duas linhas: o valor a débito de uma conta e a crédito da outra.</summary>
        public static void AcrescentarPar(List<DTOLancamentoContaPOC> l, string debito, string credito, double valor, string tipo, int numero, int linha, DateTime data,
            string descricao = null)
        {
            l.Add(new DTOLancamentoContaPOC { _ContaPOC = debito, _ValorDebito = valor, _CodigoTipoLancamento = tipo, _NumeroLancamento = numero, _FKOrcamentoLinha = linha, _DataLancamento = data, _DescricaoLancamento = descricao });
            l.Add(new DTOLancamentoContaPOC { _ContaPOC = credito, _ValorCredito = valor, _CodigoTipoLancamento = tipo, _NumeroLancamento = numero, _FKOrcamentoLinha = linha, _DataLancamento = data, _DescricaoLancamento = descricao });
        }

        /// <summary>As contas do plano que começam por um dos algarismos dados.</summary>
        public List<DTOContas> CarregaContasNoPlano(int idEscola, int ano, List<string> digitos, bool movimento, bool ativas, bool todas)
        {
            return DB.Lista("SELECT Conta, Descricao FROM PlanoContas ORDER BY Conta", r => new DTOContas { _CodigoConta = r.GetString(0), _DescricaoConta = r.GetString(1) })
                .Where(c => digitos.Any(d => c._CodigoConta.StartsWith(d, StringComparison.Ordinal))).ToList();
        }

        /// <summary>A conta do fornecedor no plano: 2211 seguida da chave do fornecedor em quatro algarismos.</summary>
        public static string ContaDoFornecedor(int idFornecedor)
        {
            return "2211" + idFornecedor.ToString("0000");
        }

        /// <summary>Acrescenta a conta ao plano quando ainda não está.</summary>
        public void CriarConta(string conta, string descricao)
        {
            DB.Valor("INSERT OR IGNORE INTO PlanoContas (Conta, Descricao) VALUES (@conta, @descricao)", ("@conta", conta), ("@descricao", descricao));
        }
    }

    /// <summary>As contas do plano que o mapeamento oficial liga a cada classificação económica (tabela MapeamentoPOC).</summary>
    public static class MapeadorPOC_Oficial
    {
        public class LClassifPOCE
        {
            public string _ContaPOCE { get; set; }
            public string _DescricaoContaPOCE { get; set; }
        }

        /// <summary>As contas mapeadas para a rubrica (a designação completa começa pela classificação mapeada).</summary>
        public static List<LClassifPOCE> GetClassificacaoPoceOficial(int ano, string rubricaCompleta)
        {
            return DB.Lista("SELECT m.ContaPOC, p.Descricao FROM MapeamentoPOC m JOIN PlanoContas p ON p.Conta = m.ContaPOC "
                    + "WHERE @rubrica LIKE m.Classificacao || '%' ORDER BY m.ContaPOC",
                r => new LClassifPOCE { _ContaPOCE = r.GetString(0), _DescricaoContaPOCE = r.GetString(1) }, ("@rubrica", rubricaCompleta));
        }
    }

    public class EscolaService
    {
        /// <summary>O código MISI e o nome da escola, ou null.</summary>
        public DTODadosEscola GetValoresDTODadosEscola(int idEscola, string logIP)
        {
            return DB.Lista("SELECT CodigoMisi, Nome FROM Escola WHERE IdEscola = @escola", r => new DTODadosEscola { CodigoEscola = r.GetString(0), NomeEscola = r.GetString(1) },
                ("@escola", idEscola)).FirstOrDefault();
        }
    }

    public class EncerramentoOrcamentalService
    {
        /// <summary>A chave da transição do compromisso para o ano seguinte, ou 0.</summary>
        public int GetIdCompromissoTransitar(int pkEncargo, bool encerrados)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(PK_CompromissoTransitar), 0) FROM CompromissoTransitar WHERE FK_Encargo = @pk AND (Encerrado = 0 OR @encerrados = 1)",
                ("@pk", pkEncargo), ("@encerrados", encerrados)));
        }
    }
}
