/*
 * The ledger entries of the expense budget, not yet saved: an initial amount is debited to 024 and
 * credited to 021, a reinforcement is debited to 024 and credited to 023.
 */
using System;
using System.Collections.Generic;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class ContasOrcamentoService
    {
        /// <summary>
        /// Both lines of each pair carry one of these codes as _CodigoTipoLancamento.
        /// </summary>
        public const string TipoInicial = "ORCINI";
        public const string TipoReforco = "ORCREF";

        /// <summary>
        /// Example: valor 100 and classificacao "X" append a debit of 100 to 024 and a credit of
        /// 100 to 021, both described "Orçamento inicial X".
        /// </summary>
        public List<DTOLancamentoContaPOC> CreateLancamentosPOCOrcamentoDespesaInicial(int idEscola, int ano, DateTime data, double valor, int idFonteFinanciamento,
            int idAtividade, int idClassificacao, string classificacao, List<DTOLancamentoContaPOC> lancamentos)
        {
            return Acrescentar(lancamentos, TipoInicial, "021", "Orçamento inicial " + classificacao, data, valor);
        }

        /// <summary>
        /// The same pair as the initial budget, but credited to 023 and described "Reforço " plus
        /// the classification.
        /// </summary>
        public List<DTOLancamentoContaPOC> CreateLancamentosPOCOrcamentoDespesaReforco(int idEscola, int ano, DateTime data, double valor, int idFonteFinanciamento,
            string numeroFonteFinanciamento, int idAtividade, string numeroAtividade, int idClassificacao, string classificacao, List<DTOLancamentoContaPOC> lancamentos)
        {
            return Acrescentar(lancamentos, TipoReforco, "023", "Reforço " + classificacao, data, valor);
        }

        /// <summary>
        /// Appends to the caller's list, or to a new one when it is null, and returns that list.
        /// Calls can therefore accumulate entries in one list. Debit and credit hold the same
        /// amount, so each pair balances.
        /// </summary>
        private static List<DTOLancamentoContaPOC> Acrescentar(List<DTOLancamentoContaPOC> lancamentos, string tipo, string contaCredito, string descricao, DateTime data, double valor)
        {
            var lista = lancamentos ?? new List<DTOLancamentoContaPOC>();
            lista.Add(new DTOLancamentoContaPOC { _ContaPOC = "024", _ValorDebito = valor, _CodigoTipoLancamento = tipo, _DescricaoLancamento = descricao, _DataLancamento = data });
            lista.Add(new DTOLancamentoContaPOC { _ContaPOC = contaCredito, _ValorCredito = valor, _CodigoTipoLancamento = tipo, _DescricaoLancamento = descricao, _DataLancamento = data });
            return lista;
        }
    }
}
