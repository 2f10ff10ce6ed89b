/*
 * The budget sheets (fólios) of a school and year, with their funding source and activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    /// <summary>
    /// Reads and inserts the budget sheets of a school and year. The three reads share one SELECT
    /// that joins each sheet to its funding source and activity numbers. Each read adds its own
    /// filter and maps rows through Ler, so the SELECT's column order and Ler's indexes must stay
    /// matched. The inner joins leave out any sheet whose funding source or activity row is
    /// missing. Inserting picks the next sheet number itself when none is given.
    /// </summary>
    public class FolioService
    {
        /// <summary>
        /// The trailing space lets each caller append its WHERE clause directly after the joins;
        /// the eight columns are read by position in Ler.
        /// </summary>
        private const string Selecao = "SELECT f.PK_Folio, f.Tipo_Folio, f.Descricao_Folio, f.FK_FonteFinanciamento, ff.Num_FonteFinanciamento, f.FK_Atividade, a.Num_Atividade, f.Ativo "
                    + "FROM Folio f JOIN FonteFinanciamento ff ON ff.PK_FonteFinanciamento = f.FK_FonteFinanciamento JOIN Atividade a ON a.PK_Atividade = f.FK_Atividade ";

        public List<DTOFolio> GetFolios(int idEscola, int ano, bool apenasAtivos = false)
        {
            // With apenasAtivos false the parameter is 0, so the OR also admits inactive sheets;
            // with true only rows with Ativo = 1 pass.
            return DB.Lista(Selecao + "WHERE f.FK_Escola = @escola AND f.Ano = @ano AND (f.Ativo = 1 OR @apenasAtivos = 0) ORDER BY f.Tipo_Folio",
                Ler,
                ("@escola", idEscola), ("@ano", ano), ("@apenasAtivos", apenasAtivos));
        }

        /// <summary>Os fólios que não são do ASE.</summary>
        public List<DTOFolio> GetFoliosSemAse(int idEscola, int ano, bool apenasAtivos)
        {
            // Same filter as GetFolios, plus only sheets with Ase = 0.
            return DB.Lista(Selecao + "WHERE f.FK_Escola = @escola AND f.Ano = @ano AND f.Ase = 0 AND (f.Ativo = 1 OR @apenasAtivos = 0) ORDER BY f.Tipo_Folio",
                Ler,
                ("@escola", idEscola), ("@ano", ano), ("@apenasAtivos", apenasAtivos));
        }

        public DTOFolio GetDadosFolio(int idFolio)
        {
            // FirstOrDefault gives null when no sheet has that key.
            return DB.Lista(Selecao + "WHERE f.PK_Folio = @folio",
                Ler, ("@folio", idFolio)).FirstOrDefault();
        }

        /// <summary>Um fólio ativo para a FF e a atividade, com o número seguinte do ano quando numeroFolio é 0; devolve a sua chave.</summary>
        public int SaveFolioAutomatico(int idEscola, int ano, int idFonteFinanciamento, string numeroFonteFinanciamento, int idAtividade, string numeroAtividade, int numeroFolio, string logIP)
        {
            // With numeroFolio 0 and sheets numbered 1 and 3 in the year, the new sheet gets MAX 3
            // + 1 = 4. With no sheets in the year the aggregate still yields one row, so the
            // number is 1. The description is "FF" plus the funding source number, then ", Ativ."
            // and the activity number.
            return Convert.ToInt32(DB.Valor("INSERT INTO Folio (FK_Escola, Ano, Tipo_Folio, Descricao_Folio, FK_FonteFinanciamento, FK_Atividade, Ativo) "
                    + "SELECT @escola, @ano, CASE WHEN @numero > 0 THEN @numero ELSE COALESCE(MAX(Tipo_Folio), 0) + 1 END, @descricao, @ff, @atividade, 1 FROM Folio WHERE FK_Escola = @escola AND Ano = @ano; "
                    + "SELECT last_insert_rowid()",
                ("@escola", idEscola), ("@ano", ano), ("@numero", numeroFolio), ("@ff", idFonteFinanciamento), ("@atividade", idAtividade),
                ("@descricao", string.Format("FF{0}, Ativ.{1}", numeroFonteFinanciamento, numeroAtividade))));
        }

        /// <summary>
        /// Indexes 0 to 7 follow the column order of Selecao.
        /// </summary>
        private static DTOFolio Ler(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            return new DTOFolio
            {
                PK_Folio = r.GetInt32(0), Tipo_Folio = r.GetInt32(1), Descricao_Folio = r.GetString(2),
                FK_FonteFinanciamento = r.GetInt32(3), Descricao_FonteFinanciamento = r.GetString(4),
                FK_Atividade = r.GetInt32(5), Descricao_Atividade = r.GetString(6), Ativo = r.GetBoolean(7)
            };
        }
    }
}
