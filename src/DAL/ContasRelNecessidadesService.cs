/*
 * The ledger entries of the authorised lines of a needs request, not yet saved: each line's total
 * is debited to 025 (cabimentos) and credited to 024 (dotações disponíveis) on the budget line of
 * its fólio and rubrica.
 */
using System;
using System.Collections.Generic;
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
                int linhaOrcamento = new OrcamentoService().GetPKOrcamentoLinha(idEscola, ano, v.FK_Folio, v.FK_ClassificacaoEconomica);
                var texto = (descricao + " " + v.Nome_Produto).Trim();
                ContasService.AcrescentarPar(lancamentos, "025", "024", v.ValorTotal_ComIva, TipoRelacaoNecessidades, 0, linhaOrcamento, data, texto);
            }
            return lancamentos;
        }
    }
}
