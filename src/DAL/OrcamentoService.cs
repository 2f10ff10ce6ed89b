/*
 * The expense budgets of the budget sheets and their lines (tables OrcamentoDespesa and
 * OrcamentoDespesaLinha). A line's committed amount (cabimentos) is the balance of its entries
 * on the 025 accounts (débitos − créditos) within the dates asked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core.Shared;

namespace ContabilidadeDAL.DAL
{
    public class OrcamentoService
    {
        public List<DTOOrcamento> GetOrcamentosDespesa(int idEscola, int ano)
        {
            return DB.Lista("SELECT o.PK_Orcamento, f.PK_Folio, f.Tipo_Folio, f.Descricao_Folio, f.FK_FonteFinanciamento, ff.Num_FonteFinanciamento, f.FK_Atividade, a.Num_Atividade "
                    + "FROM OrcamentoDespesa o JOIN Folio f ON f.PK_Folio = o.FK_Folio JOIN FonteFinanciamento ff ON ff.PK_FonteFinanciamento = f.FK_FonteFinanciamento "
                    + "JOIN Atividade a ON a.PK_Atividade = f.FK_Atividade WHERE o.FK_Escola = @escola AND o.Ano = @ano ORDER BY f.Tipo_Folio",
                r => new DTOOrcamento
                {
                    PK_Orcamento = r.GetInt32(0), _FKFolio = r.GetInt32(1), _NumFolio = r.GetInt32(2), _DescricaoFolio = r.GetString(3),
                    fk_FonteFinanciamento = r.GetInt32(4), Num_FonteFinanciamento = r.GetString(5), FK_Atividade = r.GetInt32(6), Num_Atividade = r.GetString(7)
                },
                ("@escola", idEscola), ("@ano", ano));
        }

        /// <summary>
        /// As linhas do orçamento agrupadas pelo capítulo da classificação; idClassificacao maior
        /// que zero deixa só essa rubrica. Os restantes parâmetros não mudam esta leitura.
        /// </summary>
        public Dictionary<string, List<DTOOrcamentoLinha>> GetOrcamentosDespesaLinhas(int idEscola, DTOOrcamento orcamento, int ano, DateTime dataDe, DateTime dataAte,
            bool detalhe, bool temAse, int idClassificacao, List<int> classificacoes = null, DataTable tabela = null, ProgressReporter progresso = null, bool recalcular = false)
        {
            var linhas = DB.Lista("SELECT l.PK_OrcamentoLinha, c.PK_ClassificacaoEconomica, c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, c.Classif_Descricao, l.Valor_Orcamentado, "
                    + "(SELECT COALESCE(SUM(m.ValorDebito - m.ValorCredito), 0) FROM LancamentoConta m WHERE m.FK_OrcamentoLinha = l.PK_OrcamentoLinha AND m.ContaPOC LIKE '025%' AND m.Data BETWEEN @de AND @ate) "
                    + "FROM OrcamentoDespesaLinha l JOIN OrcamentoDespesa o ON o.PK_Orcamento = l.FK_Orcamento JOIN ClassificacaoEconomica c ON c.PK_ClassificacaoEconomica = l.FK_ClassificacaoEconomica "
                    + "WHERE o.PK_Orcamento = @orcamento AND o.FK_Escola = @escola AND o.Ano = @ano AND (@classificacao <= 0 OR c.PK_ClassificacaoEconomica = @classificacao) ORDER BY c.Classificacao_Economica",
                r => new DTOOrcamentoLinha
                {
                    PK_OrcamentoLinha = r.GetInt32(0), FK_ClassificacaoEconomica = r.GetInt32(1), Classificacao_Economica = r.GetString(2),
                    Classif_Alinea = r.GetString(3), Classif_SubAlinea = r.GetString(4), Classif_Descricao = r.GetString(5),
                    Valor_Orcamentado = r.GetDouble(6), _ValorPocCabimentos = r.GetDouble(7)
                },
                ("@orcamento", orcamento.PK_Orcamento), ("@escola", idEscola), ("@ano", ano), ("@classificacao", idClassificacao),
                ("@de", dataDe.ToString("yyyy-MM-dd")), ("@ate", dataAte.ToString("yyyy-MM-dd")));
            return linhas.GroupBy(l => ClassificacaoEconomicaService.Capitulo(l.Classificacao_Economica))
                .ToDictionary(g => g.Key, g => g.ToList());
        }
    }
}
