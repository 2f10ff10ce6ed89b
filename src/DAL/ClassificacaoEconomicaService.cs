/*
 * The economic classifications of the year, and those a budget sheet allows (table FolioClassificacao).
 */
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class ClassificacaoEconomicaService
    {
        public List<DTOClassificacaoEconomica> GetClassificacoesEconomicasDoFolio(int idEscola, int idFolio, int ano)
        {
            return DB.Lista("SELECT c.PK_ClassificacaoEconomica, c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, c.Classif_Descricao "
                    + "FROM ClassificacaoEconomica c JOIN FolioClassificacao fc ON fc.FK_ClassificacaoEconomica = c.PK_ClassificacaoEconomica "
                    + "JOIN Folio f ON f.PK_Folio = fc.FK_Folio WHERE f.PK_Folio = @folio AND f.FK_Escola = @escola AND c.Ano = @ano ORDER BY c.Classificacao_Economica",
                r => new DTOClassificacaoEconomica
                {
                    PK_ClassificacaoEconomica = r.GetInt32(0), Classificacao_Economica = r.GetString(1), Classif_Alinea = r.GetString(2),
                    Classif_SubAlinea = r.GetString(3), Classif_Descricao = r.GetString(4), Classif_1Parte = Capitulo(r.GetString(1))
                },
                ("@folio", idFolio), ("@escola", idEscola), ("@ano", ano));
        }

        /// <summary>O capítulo de uma classificação: os dois primeiros algarismos.</summary>
        public static string Capitulo(string classificacao)
        {
            return classificacao.Length > 2 ? classificacao.Substring(0, 2) : classificacao;
        }
    }
}
