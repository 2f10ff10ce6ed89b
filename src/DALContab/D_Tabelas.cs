/*
 * Records of the reference tables, each read by its key: fólios (table Folio), funding sources,
 * activities and economic classifications.
 */
using System;
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    public class D_Folio : RecordBase
    {
        /// <summary>
        /// Names only the table; each property below reads its column by name through Valor of
        /// RecordBase.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("Folio");

        /// <summary>
        /// DB.Ligacao goes to RecordBase as a method group, not as an open connection, together
        /// with the key column and the id.
        /// </summary>
        public D_Folio(int id) : base(DB.Ligacao, Schema, "PK_Folio", id) { }

        /// <summary>
        /// A NULL column reaches Convert as 0, so NULL and a stored 0 read the same; this holds for
        /// the three integer properties.
        /// </summary>
        public int TipoFolio => Convert.ToInt32(Valor("Tipo_Folio") ?? 0);
        public int FK_FonteFinanciamento => Convert.ToInt32(Valor("FK_FonteFinanciamento") ?? 0);
        public int FK_Atividade => Convert.ToInt32(Valor("FK_Atividade") ?? 0);
    }

    public class D_FonteFinanciamento : RecordBase
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("FonteFinanciamento");

        public D_FonteFinanciamento(int id) : base(DB.Ligacao, Schema, "PK_FonteFinanciamento", id) { }

        /// <summary>
        /// The cast leaves a NULL as null but throws InvalidCastException when the stored value is
        /// not text.
        /// </summary>
        public string NumFonteFinanciamento => (string)Valor("Num_FonteFinanciamento");
    }

    public class D_Atividade : RecordBase
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("Atividade");

        public D_Atividade(int id) : base(DB.Ligacao, Schema, "PK_Atividade", id) { }

        public string NumAtividade => (string)Valor("Num_Atividade");
    }

    public class D_ClassificacaoEconomica : RecordBase
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("ClassificacaoEconomica");

        /// <summary>
        /// ClassifAA below turns NULL into false and any nonzero integer into true.
        /// </summary>
        public D_ClassificacaoEconomica(int id) : base(DB.Ligacao, Schema, "PK_ClassificacaoEconomica", id) { }

        /// <summary>Uma classificação do ano anterior, que tem equivalente no ano.</summary>
        public bool ClassifAA => Convert.ToInt64(Valor("ClassifAA") ?? 0L) != 0;
    }
}
