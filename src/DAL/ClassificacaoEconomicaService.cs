/*
 * The economic classifications of the year, and those a budget sheet allows (table FolioClassificacao).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class ClassificacaoEconomicaService
    {
        private const string Selecao = "SELECT c.PK_ClassificacaoEconomica, c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, c.Classif_Descricao, c.ClassifAA FROM ClassificacaoEconomica c ";

        public List<DTOClassificacaoEconomica> GetClassificacoesEconomicasDoFolio(int idEscola, int idFolio, int ano)
        {
            return DB.Lista(Selecao + "JOIN FolioClassificacao fc ON fc.FK_ClassificacaoEconomica = c.PK_ClassificacaoEconomica "
                    + "JOIN Folio f ON f.PK_Folio = fc.FK_Folio WHERE f.PK_Folio = @folio AND f.FK_Escola = @escola AND c.Ano = @ano ORDER BY c.Classificacao_Economica",
                Ler, ("@folio", idFolio), ("@escola", idEscola), ("@ano", ano));
        }

        /// <summary>As classificações das chaves dadas.</summary>
        public List<DTOClassificacaoEconomica> GetClassificacoesEconomicas(List<int> ids)
        {
            var lista = new List<DTOClassificacaoEconomica>();
            foreach (var id in ids)
                lista.AddRange(DB.Lista(Selecao + "WHERE c.PK_ClassificacaoEconomica = @id", Ler, ("@id", id)));
            return lista;
        }

        /// <summary>A rubrica como o ecrã a mostra: a classificação com a alínea e a subalínea, e a descrição.</summary>
        public string GetClassificacaoEconomicaCompleta(int id)
        {
            var c = GetClassificacoesEconomicas(new List<int> { id }).FirstOrDefault();
            return c == null ? "" : c.Classificacao_Economica + c.Classif_Alinea + c.Classif_SubAlinea + " " + c.Classif_Descricao;
        }

        /// <summary>A classificação do ano com o código da classificação dada (de um ano anterior), ou 0.</summary>
        public int GetPkClassifDoAno_PeloPkAnoAnterior(int ano, int idAnterior)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(c.PK_ClassificacaoEconomica), 0) FROM ClassificacaoEconomica c JOIN ClassificacaoEconomica a "
                    + "ON a.Classificacao_Economica = c.Classificacao_Economica AND a.Classif_Alinea = c.Classif_Alinea AND a.Classif_SubAlinea = c.Classif_SubAlinea "
                    + "WHERE a.PK_ClassificacaoEconomica = @anterior AND c.Ano = @ano", ("@anterior", idAnterior), ("@ano", ano)));
        }

        private static DTOClassificacaoEconomica Ler(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            return new DTOClassificacaoEconomica
            {
                PK_ClassificacaoEconomica = r.GetInt32(0), Classificacao_Economica = r.GetString(1), Classif_Alinea = r.GetString(2),
                Classif_SubAlinea = r.GetString(3), Classif_Descricao = r.GetString(4), Classif_1Parte = Capitulo(r.GetString(1)), ClassifAA = r.GetBoolean(5)
            };
        }

        /// <summary>O capítulo de uma classificação: os dois primeiros algarismos.</summary>
        public static string Capitulo(string classificacao)
        {
            return classificacao.Length > 2 ? classificacao.Substring(0, 2) : classificacao;
        }
    }
}
