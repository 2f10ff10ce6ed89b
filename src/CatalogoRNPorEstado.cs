/*
 * The needs requests of the school and year with the state their lines give (RegrasRN.Codigo),
 * for the lists by state; the supplier is filled in only for the items that are shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALContab;

namespace ContabilidadeDAL.Acessibilidade
{
    public class CatalogoRNPorEstado
    {
        private readonly ContextoOperacao _ctx;

        /// <summary>
        /// Keeps the context; Todas reads its Ano, IdEscola and TemAse from it.
        /// </summary>
        public CatalogoRNPorEstado(ContextoOperacao ctx) { _ctx = ctx; }

        public List<ItemRNEstado> Todas()
        {
            // Only the keys of the school's requests for the year are selected here; each request
            // is then loaded in full through the service, one call per row.
            var ds = DB.Select(M_RelacaoNecessidades.Columns.PK_RelacaoNecessidades)
                .From(M_RelacaoNecessidades.Schema)
                .Where(M_RelacaoNecessidades.Columns.AnoEconomico).IsEqualTo(_ctx.Ano)
                .And(M_RelacaoNecessidades.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
                .ExecuteDataSet();
            var service = new RelacaoNecessidadesService();
            var catalogo = new CatalogoRN(_ctx);
            var itens = new List<ItemRNEstado>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                var dto = service.GetRelacaoNecessidades(_ctx.IdEscola, _ctx.Ano, Convert.ToInt32(row[0]), _ctx.TemAse);
                // Each contract line is turned into a ParaLinha line. The item's total is their
                // sum rounded to two decimals, and its state comes from the same lines. With no
                // rows, Todas returns an empty list.
                var linhas = service.GetListaRelacaoNecessidadesValoresContrato(dto, false).Select(l => catalogo.ParaLinha(l.RNValor)).ToList();
                itens.Add(new ItemRNEstado
                {
                    IdRN = dto.PK_RelacaoNecessidades, Numero = dto.Numero_Relacao, Data = CatalogoRN.DataVoz(dto.Data_Relacao),
                    Total = UtilService.Arredonda(linhas.Sum(l => l.Total), 2), Estado = RegrasRNPorEstado.CodigoDasLinhas(linhas)
                });
            }
            return itens;
        }

        /// <summary>
        /// Todas leaves Fornecedor unset, so call this only on the items to be shown. It makes one
        /// supplier lookup per item and overwrites any earlier value.
        /// </summary>
        public void PreencherFornecedores(List<ItemRNEstado> itens)
        {
            var service = new RelacaoNecessidadesService();
            foreach (var item in itens) item.Fornecedor = RegrasRNPorEstado.Fornecedor(service.GetNomesFornecedores(item.IdRN));
        }
    }
}
