/*
 * The needs requests (table RelacaoNecessidades) and their lines (table
 * RelacaoNecessidadesValores), as the SubSonic query builder names them; a line is also read as
 * one record by its key.
 */
using System;
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// Not a record type: only the table, its key column object and column names.
    /// </summary>
    public class M_RelacaoNecessidades
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("RelacaoNecessidades");
        /// <summary>
        /// Static fields start in textual order, so Schema must stay above this line; placed before
        /// it, the column would get a null table.
        /// </summary>
        public static readonly TableSchema.TableColumn PK_RelacaoNecessidadesColumn = new TableSchema.TableColumn(Schema, Columns.PK_RelacaoNecessidades);

        public struct Columns
        {
            public const string PK_RelacaoNecessidades = "PK_RelacaoNecessidades";
            public const string AnoEconomico = "AnoEconomico";
            public const string FK_Escola = "FK_Escola";
        }
    }

    public class M_RelacaoNecessidadesValores : RecordBase
    {
        /// <summary>
        /// Schema is declared below, but static fields are set before any instance constructor
        /// runs, so it is ready here.
        /// </summary>
        public M_RelacaoNecessidadesValores(int id) : base(DB.Ligacao, Schema, Columns.PK_RelacaoNecessidadesValor, id) { }

        /// <summary>
        /// NULL reads as 0 for both amounts, so a missing quantity and a zero quantity look the
        /// same.
        /// </summary>
        public double Quantidade => Convert.ToDouble(Valor("Quantidade") ?? 0d);
        public double ValorTotalComIva => Convert.ToDouble(Valor("ValorTotalComIva") ?? 0d);

        public static readonly TableSchema.Table Schema = new TableSchema.Table("RelacaoNecessidadesValores");
        /// <summary>
        /// Built from Schema above it, under the same textual-order rule as in
        /// M_RelacaoNecessidades.
        /// </summary>
        public static readonly TableSchema.TableColumn FK_RelacaoNecessidadesColumn = new TableSchema.TableColumn(Schema, Columns.FK_RelacaoNecessidades);

        public struct Columns
        {
            public const string PK_RelacaoNecessidadesValor = "PK_RelacaoNecessidadesValor";
            public const string FK_RelacaoNecessidades = "FK_RelacaoNecessidades";
            public const string FK_Produto = "FK_Produto";
            public const string FK_Folio = "FK_Folio";
            public const string FK_ClassificacaoEconomica = "FK_ClassificacaoEconomica";
        }
    }
}
