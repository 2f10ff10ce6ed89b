/*
 * Writes a needs request with its lines, and builds and checks the ledger entries of its
 * authorised lines (025 debited, 024 credited on each line's budget line), for one
 * ContextoOperacao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.DALDTOs.DTOContratacaoPublica;

namespace ContabilidadeDAL.Acessibilidade
{
    public class GravacaoRN
    {
        private readonly ContextoOperacao _ctx;

        public GravacaoRN(ContextoOperacao ctx) { _ctx = ctx; }

        /// <summary>Cria a RN ou grava o seu novo estado; lançamentos não vazios substituem os da RN. Devolve a chave da RN.</summary>
        public int Gravar(DTORelacaoNecessidades dto, List<LinhasContratoValoresRN> linhas, List<DTOLancamentoContaPOC> lancamentos)
        {
            return new RelacaoNecessidadesService().SaveRelacaoNecessidades(_ctx.IdEscola, _ctx.Ano, dto, linhas, lancamentos);
        }

        public List<DTOLancamentoContaPOC> CriarLancamentos(int idRN, int numero, DateTime data, List<DTORelacaoNecessidadesValor> linhas)
        {
            return new ContasRelNecessidadesService().CreateLancamentoPOC_RelNecessidades(_ctx.Ano, _ctx.IdEscola, idRN, data, linhas, "RN nº " + numero);
        }

        /// <summary>Débito igual a crédito, e o que sai da conta 024 igual ao total autorizado.</summary>
        public List<string> ValidarLancamentos(List<DTOLancamentoContaPOC> lancamentos, double totalAutorizado)
        {
            return RegrasRN.ValidarTotaisPOC(lancamentos.Sum(l => l._ValorDebito), lancamentos.Sum(l => l._ValorCredito),
                lancamentos.Where(l => l._ContaPOC == "024").Sum(l => l._ValorCredito - l._ValorDebito), totalAutorizado);
        }
    }
}
