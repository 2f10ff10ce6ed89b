/*
 * The commitments (table Encargo) and the cash sheets (table FolhaCofre), each read as one record
 * by its key, and the log of operations not yet finished (table ProcessamentoIncompleto), as the
 * SubSonic query builder names them. Dates are kept as yyyy-MM-dd; a null date has no value.
 */
using System;
using ContabilidadeDAL.DAL;
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    public class M_Encargo : RecordBase
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("Encargo");

        /// <summary>
        /// Column names shared by the accessors below and by SubSonic queries; NumAutorizacao and
        /// DataPagamento use literal names that are not listed here.
        /// </summary>
        public struct Columns
        {
            public const string PK_Encargo = "PK_Encargo";
            public const string FK_Escola = "FK_Escola";
            public const string AnoEconomico = "AnoEconomico";
            public const string FK_Fornecedor = "FK_Fornecedor";
            public const string NumeroCompromisso = "NumeroCompromisso";
            public const string NumeroRDF = "NumeroRDF";
            public const string DataRDF = "DataRDF";
            public const string DataAutorizacaoPagam = "DataAutorizacaoPagam";
            public const string FK_FolhaCofre = "FK_FolhaCofre";
        }

        /// <summary>
        /// Keyed by PK_Encargo through the same constant that the Columns struct exposes.
        /// </summary>
        public M_Encargo(int id) : base(DB.Ligacao, Schema, Columns.PK_Encargo, id) { }

        /// <summary>
        /// Each integer accessor reads the column anew on every call and turns NULL into 0.
        /// </summary>
        public int FK_Escola => Convert.ToInt32(Valor(Columns.FK_Escola) ?? 0);
        public int AnoEconomico => Convert.ToInt32(Valor(Columns.AnoEconomico) ?? 0);
        public int NumAutorizacao => Convert.ToInt32(Valor("NumAutorizacao") ?? 0);
        public int FK_FolhaCofre => Convert.ToInt32(Valor(Columns.FK_FolhaCofre) ?? 0);
        /// <summary>
        /// Tells a NULL FK_FolhaCofre apart from a stored 0, which FK_FolhaCofre itself reads the
        /// same.
        /// </summary>
        public bool FK_FolhaCofreHasValue => Valor(Columns.FK_FolhaCofre) != null;
        /// <summary>
        /// When the column is NULL the date is DateTime.MinValue, so check DataRDFHasValue before
        /// using it; the other date pairs work the same way.
        /// </summary>
        public DateTime DataRDF => Data(Columns.DataRDF);
        public bool DataRDFHasValue => Valor(Columns.DataRDF) != null;
        public DateTime DataAutorizacaoPagam => Data(Columns.DataAutorizacaoPagam);
        public bool DataAutorizacaoPagamHasValue => Valor(Columns.DataAutorizacaoPagam) != null;
        public DateTime DataPagamento => Data("DataPagamento");
        public bool DataPagamentoHasValue => Valor("DataPagamento") != null;

        /// <summary>
        /// Casts the stored value to string and parses it with CDateMinha, which accepts only the
        /// formats in its list; other text throws FormatException and a non-text value throws
        /// InvalidCastException.
        /// </summary>
        private DateTime Data(string coluna)
        {
            var v = Valor(coluna);
            return v == null ? DateTime.MinValue : UtilService.CDateMinha((string)v);
        }
    }

    public class M_FolhaCofre : RecordBase
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("FolhaCofre");

        /// <summary>
        /// Read by PK_FolhaCofre like M_Encargo; these names serve queries too, and only
        /// NumeroDocumento has an accessor, with NULL read as 0.
        /// </summary>
        public struct Columns
        {
            public const string PK_FolhaCofre = "PK_FolhaCofre";
            public const string FK_Escola = "FK_Escola";
            public const string AnoEconomico = "AnoEconomico";
            public const string Data = "Data";
            public const string FK_TipoMovimentoFolhaCofre = "FK_TipoMovimentoFolhaCofre";
            public const string NumeroDocumento = "NumeroDocumento";
        }

        public M_FolhaCofre(int id) : base(DB.Ligacao, Schema, Columns.PK_FolhaCofre, id) { }

        public int NumeroDocumento => Convert.ToInt32(Valor(Columns.NumeroDocumento) ?? 0);
    }

    /// <summary>
    /// Not a record type: it offers only the table and column names, for the SubSonic query
    /// builder.
    /// </summary>
    public class D_ProcessamentoIncompleto
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("ProcessamentoIncompleto");

        public struct Columns
        {
            public const string FK_Escola = "FK_Escola";
            public const string AnoEconomico = "AnoEconomico";
            public const string TipoRegisto = "TipoRegisto";
            public const string FK_OrigemRegisto = "FK_OrigemRegisto";
            public const string Descricao = "Descricao";
        }
    }
}
