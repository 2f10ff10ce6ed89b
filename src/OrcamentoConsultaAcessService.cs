/*
 * Answers the two voice read requests on the expense budget: the active budget sheets of the
 * school and year, and the budget lines of one sheet. Both methods check the "Ver" permission on
 * the budget menu before reading anything. Line lookup, visibility and amounts come from
 * ResolucaoOrcamento, and code filtering comes from RubricaVoz.
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// A leitura do orçamento para a voz: os fólios ativos (e se já têm orçamento) e, num fólio,
    /// as rubricas (linhas) onde se lança a despesa. O filtro de rubrica aceita o código inteiro
    /// ou o seu início — leitura só.
    /// </summary>
    public class OrcamentoConsultaAcessService
    {
        private const string SemPermissaoVer = "Sem permissão para ver o orçamento.";

        /// <summary>
        /// Builds a set of the sheet ids that already have an expense budget, so each active sheet
        /// gets its TemOrcamento flag from a set lookup and not from a scan of the budget list.
        /// </summary>
        public ResultadoOperacao<List<FolioVoz>> Folios(ContextoOperacao ctx)
        {
            var erro = PermissoesMenuVoz.Verificar(ctx, ResolucaoOrcamento.GrupoMenu, ResolucaoOrcamento.NomeMenu, AcaoMenu.Ver, SemPermissaoVer);
            if (erro != null)
                return ResultadoOperacao<List<FolioVoz>>.Falha(erro);

            // Only _FKFolio is kept, so several budgets on one sheet still give a single entry in
            // the set.
            var comOrcamento = new HashSet<int>(
                new OrcamentoService().GetOrcamentosDespesa(ctx.IdEscola, ctx.Ano).Select(o => o._FKFolio));

            // Inactive sheets are dropped before mapping, so they never appear in the spoken list,
            // whether or not they have a budget.
            var folios = new FolioService().GetFolios(ctx.IdEscola, ctx.Ano)
                .Where(f => f.Ativo)
                .Select(f => new FolioVoz
                {
                    IdFolio = f.PK_Folio,
                    Numero = f.Tipo_Folio,
                    Descricao = f.Descricao_Folio,
                    NumeroFF = f.Descricao_FonteFinanciamento,
                    NumeroAtividade = f.Descricao_Atividade,
                    TemOrcamento = comOrcamento.Contains(f.PK_Folio),
                })
                .ToList();

            return ResultadoOperacao<List<FolioVoz>>.Ok(folios);
        }

        /// <summary>
        /// Turns the spoken sheet number into its budget and lists that budget's visible lines. A
        /// blank rubrica returns every visible line, and a non-blank one keeps only the exact or
        /// prefix matches.
        /// </summary>
        public ResultadoOperacao<List<RubricaOrcamento>> Rubricas(ContextoOperacao ctx, string folio, string rubrica)
        {
            var erro = PermissoesMenuVoz.Verificar(ctx, ResolucaoOrcamento.GrupoMenu, ResolucaoOrcamento.NomeMenu, AcaoMenu.Ver, SemPermissaoVer);
            if (erro != null)
                return ResultadoOperacao<List<RubricaOrcamento>>.Falha(erro);

            var res = new ResolucaoOrcamento(ctx);
            var o = res.Orcamento(folio, out string erroF);
            // erroF either asks for the sheet or says that the year has no budget for it.
            if (o == null)
                return ResultadoOperacao<List<RubricaOrcamento>>.Falha(erroF);

            var linhas = res.Linhas(o);

            if (!string.IsNullOrWhiteSpace(rubrica))
            {
                linhas = RubricaVoz.Filtrar(linhas, rubrica, res.Codigo);
                // An empty match is a failure that names the requested code, and not an empty
                // success, so the caller can tell the user that the code was not found.
                if (linhas.Count == 0)
                    return ResultadoOperacao<List<RubricaOrcamento>>.Falha(
                        "A rubrica " + rubrica.Trim() + " não existe no orçamento do fólio " + o._NumFolio + ".");
            }

            return ResultadoOperacao<List<RubricaOrcamento>>.Ok(linhas.Select(l => res.ParaRubrica(o, l)).ToList());
        }
    }
}
