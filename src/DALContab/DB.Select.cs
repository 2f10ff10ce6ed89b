/*
 * The SubSonic query builder over this database.
 */
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    public static partial class DB
    {
        public static SqlQuery Select(params string[] colunas)
        {
            return new SqlQuery(Ligacao, colunas);
        }
    }
}
