/*
 * The profiles of the access settings, in their order (table Perfis).
 */
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;

namespace ContabilidadeDAL.DAL
{
    public class AcessoMenus
    {
        /// <summary>Os perfis pela sua ordem: ordem » nome.</summary>
        public SortedDictionary<int, string> ConstroiDCPerfis()
        {
            var perfis = new SortedDictionary<int, string>();
            using (var ligacao = DB.Ligacao())
            using (var comando = ligacao.CreateCommand())
            {
                comando.CommandText = "SELECT Ordem, NomePerfil FROM Perfis";
                using (var r = comando.ExecuteReader())
                {
                    while (r.Read()) perfis[r.GetInt32(0)] = r.GetString(1);
                }
            }
            return perfis;
        }
    }
}
