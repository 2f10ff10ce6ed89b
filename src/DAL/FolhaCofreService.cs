/*
 * The cash sheet (table FolhaCofre): its documents are numbered in date order within the year, so a
 * document dated before later ones takes the next number of its day and the later ones move up by
 * one. A payment of commitments writes one document for the lot and links each commitment to it;
 * the payment's ledger entries are the supplier account debited and the cash (111) or bank (121)
 * account credited, with the budget payment (028 debited, 027 credited) on each commitment's
 * budget line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class FolhaCofreService
    {
        /// <summary>O último número de documento das folhas do ano até ao dia dado, ou 0.</summary>
        public int GetUltimoNumeroFolhaCofre(int ano, DateTime dia, bool ase)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(NumeroDocumento), 0) FROM FolhaCofre WHERE AnoEconomico = @ano AND Data <= @dia",
                ("@ano", ano), ("@dia", dia.ToString("yyyy-MM-dd"))));
        }

        /// <summary>
        /// O que a rubrica do fólio tem para pagar despesa: o orçamentado menos o valor dos RDF com o
        /// pagamento já autorizado.
        /// </summary>
        public double GetSaldoParaDocumentoDespesa(int idFolio, int ano, int idEscola, int idClassificacao)
        {
            var orcamento = new OrcamentoService();
            return orcamento.GetValorOrcamentado(orcamento.GetPKOrcamentoLinha(idEscola, ano, idFolio, idClassificacao))
                - Convert.ToDouble(DB.Valor("SELECT COALESCE(SUM(ValorTotalComIva), 0) FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano AND FK_Folio = @folio "
                    + "AND FK_ClassificacaoEconomica = @classificacao AND DataAutorizacaoPagam IS NOT NULL",
                ("@escola", idEscola), ("@ano", ano), ("@folio", idFolio), ("@classificacao", idClassificacao)));
        }

        /// <summary>
        /// O documento da folha do cofre que paga os compromissos, com o número seguinte do seu dia (os
        /// posteriores sobem um número); os compromissos ficam pagos nele. Devolve a chave da folha.
        /// </summary>
        public int SaveFolhaCofrePagamentoEncargos(int idEscola, int ano, DateTime dia, int idTipoMovimento, string numeroCheque, int idConta,
            double total, List<DTOEncargo> compromissos, string descricao, int idEntidade, bool temAse, string logIP)
        {
            int numero = GetUltimoNumeroFolhaCofre(ano, dia, temAse) + 1;
            DB.Valor("UPDATE FolhaCofre SET NumeroDocumento = NumeroDocumento + 1 WHERE AnoEconomico = @ano AND NumeroDocumento >= @numero", ("@ano", ano), ("@numero", numero));
            int id = Convert.ToInt32(DB.Valor("INSERT INTO FolhaCofre (FK_Escola, AnoEconomico, Data, FK_TipoMovimentoFolhaCofre, NumeroDocumento, NumeroCheque, Descricao, Valor) "
                    + "VALUES (@escola, @ano, @dia, @tipo, @numero, @cheque, @descricao, @valor); SELECT last_insert_rowid()",
                ("@escola", idEscola), ("@ano", ano), ("@dia", dia.ToString("yyyy-MM-dd")), ("@tipo", idTipoMovimento), ("@numero", numero),
                ("@cheque", numeroCheque ?? ""), ("@descricao", descricao ?? ""), ("@valor", total)));
            foreach (var e in compromissos)
                DB.Valor("UPDATE Encargo SET FK_FolhaCofre = @folha, DataPagamento = @dia WHERE PK_Encargo = @pk", ("@folha", id), ("@dia", dia.ToString("yyyy-MM-dd")), ("@pk", e.PK_Encargo));
            return id;
        }
    }

    public class FolhaCofreSaseService
    {
        /// <summary>Numera de novo os documentos da folha do cofre do ano, pela data e pela ordem em que foram gravados.</summary>
        public void UpdateNumDocsFolhaCofreSASE(int ano, int idEscola, DateTime dia, string logIP)
        {
            var folhas = DB.Lista("SELECT PK_FolhaCofre FROM FolhaCofre WHERE AnoEconomico = @ano ORDER BY Data, NumeroDocumento, PK_FolhaCofre", r => r.GetInt32(0), ("@ano", ano));
            for (int i = 0; i < folhas.Count; i++)
                DB.Valor("UPDATE FolhaCofre SET NumeroDocumento = @numero WHERE PK_FolhaCofre = @pk", ("@numero", i + 1), ("@pk", folhas[i]));
        }
    }

    /// <summary>Os lançamentos de um pagamento de compromissos, pela forma de pagamento.</summary>
    public static class MapeadorLancamentosPoc
    {
        public const string TipoPagamento = "PAG";

        public static List<DTOLancamentoContaPOC> ParaPagamentoPorCheque(int idFolha, List<DTOEncargo> compromissos, string numeroCheque, DateTime data, bool ase)
        {
            return Pagamento(idFolha, compromissos, "121", "Cheque " + numeroCheque, data);
        }

        public static List<DTOLancamentoContaPOC> ParaPagamentoPorTransferencia(int idFolha, List<DTOEncargo> compromissos, DateTime data, bool ase)
        {
            return Pagamento(idFolha, compromissos, "121", "Transferência", data);
        }

        public static List<DTOLancamentoContaPOC> ParaPagamentoEmNumerario(int idFolha, List<DTOEncargo> compromissos, DateTime data, bool ase)
        {
            return Pagamento(idFolha, compromissos, "111", "Numerário", data);
        }

        /// <summary>Por compromisso, a conta do fornecedor a débito; a tesouraria a crédito do total.</summary>
        private static List<DTOLancamentoContaPOC> Pagamento(int idFolha, List<DTOEncargo> compromissos, string tesouraria, string forma, DateTime data)
        {
            var l = compromissos.Select(e => new DTOLancamentoContaPOC
            {
                _ContaPOC = ContasService.ContaDoFornecedor(e.FK_Fornecedor), _ValorDebito = e.Valor_TotalComIva, _FKEncargo = e.PK_Encargo, _FKFolhaCofre = idFolha,
                _CodigoTipoLancamento = TipoPagamento, _DataLancamento = data, _DescricaoLancamento = "Pagamento do RDF Nº " + e.Numero_RDF + " - " + (e.Nome_Fornecedor ?? "").Trim()
            }).ToList();
            l.Add(new DTOLancamentoContaPOC
            {
                _ContaPOC = tesouraria, _ValorCredito = UtilService.Arredonda(compromissos.Sum(e => e.Valor_TotalComIva), 2), _FKFolhaCofre = idFolha,
                _CodigoTipoLancamento = TipoPagamento, _DataLancamento = data, _DescricaoLancamento = "Pagamento - " + forma
            });
            return l;
        }
    }

    public class SNCCompromissoService
    {
        /// <summary>O pagamento no orçamento do compromisso: o que a conta do fornecedor recebe, a débito da 028 e a crédito da 027.</summary>
        public List<DTOLancamentoContaPOCExtra> CreateLancamentoPocExtra(int ano, int pkEncargo, List<DTOLancamentoContaPOC> lancamentos, bool ase)
        {
            double valor = UtilService.Arredonda(lancamentos.Where(l => (l._ContaPOC ?? "").StartsWith("22", StringComparison.Ordinal)).Sum(l => l._ValorDebito - l._ValorCredito), 2);
            if (valor == 0 || lancamentos.Count == 0)
                return new List<DTOLancamentoContaPOCExtra>();
            var registo = new M_Encargo(pkEncargo);
            var encargo = new EncargosService().GetEncargo(pkEncargo);
            int linha = new OrcamentoService().GetPKOrcamentoLinha(registo.FK_Escola, registo.AnoEconomico, encargo.FK_Folio, encargo.FK_ClassificacaoEconomica);
            var modelo = lancamentos[0];
            return new List<DTOLancamentoContaPOCExtra>
            {
                new DTOLancamentoContaPOCExtra { _ContaPOC = "028", _ValorDebito = valor, _FKEncargo = pkEncargo, _FKOrcamentoLinha = linha, _CodigoTipoLancamento = modelo._CodigoTipoLancamento, _DataLancamento = modelo._DataLancamento, _DescricaoLancamento = modelo._DescricaoLancamento },
                new DTOLancamentoContaPOCExtra { _ContaPOC = "027", _ValorCredito = valor, _FKEncargo = pkEncargo, _FKOrcamentoLinha = linha, _CodigoTipoLancamento = modelo._CodigoTipoLancamento, _DataLancamento = modelo._DataLancamento, _DescricaoLancamento = modelo._DescricaoLancamento }
            };
        }
    }
}
