/*
 * The ledger entries of the authorised lines of a needs request, not yet saved: each line's total
 * is debited to 025 (cabimentos) and credited to 024 (dotações disponíveis) on the budget line of
 * its fólio and rubrica.
 */
using System;
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class ContasRelNecessidadesService
    {
        public const string TipoRelacaoNecessidades = "RN";

        public List<DTOLancamentoContaPOC> CreateLancamentoPOC_RelNecessidades(int ano, int idEscola, int idRelacaoNecessidades, DateTime data, List<DTORelacaoNecessidadesValor> linhas, string descricao)
        {
            var lancamentos = new List<DTOLancamentoContaPOC>();
            foreach (var v in linhas)
            {
                if (!v.Autorizacao_Aceite || v.ValorTotal_ComIva == 0) continue;
                int linhaOrcamento = Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(l.PK_OrcamentoLinha), 0) FROM OrcamentoDespesaLinha l JOIN OrcamentoDespesa o ON o.PK_Orcamento = l.FK_Orcamento "
                        + "WHERE o.FK_Escola = @escola AND o.Ano = @ano AND o.FK_Folio = @folio AND l.FK_ClassificacaoEconomica = @classificacao",
                    ("@escola", idEscola), ("@ano", ano), ("@folio", v.FK_Folio), ("@classificacao", v.FK_ClassificacaoEconomica)));
                var texto = (descricao + " " + v.Nome_Produto).Trim();
                lancamentos.Add(new DTOLancamentoContaPOC { _ContaPOC = "025", _ValorDebito = v.ValorTotal_ComIva, _CodigoTipoLancamento = TipoRelacaoNecessidades, _DescricaoLancamento = texto, _DataLancamento = data, _FKOrcamentoLinha = linhaOrcamento });
                lancamentos.Add(new DTOLancamentoContaPOC { _ContaPOC = "024", _ValorCredito = v.ValorTotal_ComIva, _CodigoTipoLancamento = TipoRelacaoNecessidades, _DescricaoLancamento = texto, _DataLancamento = data, _FKOrcamentoLinha = linhaOrcamento });
            }
            return lancamentos;
        }
    }
}
