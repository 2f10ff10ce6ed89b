/*
 * Reads the per-menu access settings (table configuracaodeAcesso).
 */
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    /// <summary>
    /// Loads every row of the access settings table into a list. Each entry holds a profile and
    /// menu pair with its full access, visibility, create, edit and delete flags.
    /// </summary>
    public static class ModelPressistenceContabilidade
    {
        public static List<configuracaodeAcesso> DesserializeModel()
        {
            var lista = new List<configuracaodeAcesso>();
            // The connection, command and reader are disposed in reverse order as each using block
            // ends, even when reading throws.
            using (var ligacao = DB.Ligacao())
            using (var comando = ligacao.CreateCommand())
            {
                comando.CommandText = "SELECT NomePerfil, DescMenuPai, DescSubMenu, AcessoTotal, Visivel, PCriar, PEditar, PApagar FROM configuracaodeAcesso";
                using (var r = comando.ExecuteReader())
                {
                    // Columns are read by position, so they must follow the SELECT's order; an
                    // empty table gives an empty list.
                    while (r.Read())
                    {
                        lista.Add(new configuracaodeAcesso
                        {
                            NomePerfil = r.GetString(0), DescMenuPai = r.GetString(1), DescSubMenu = r.GetString(2),
                            AcessoTotal = r.GetBoolean(3), Visivel = r.GetBoolean(4),
                            PCriar = r.GetBoolean(5), PEditar = r.GetBoolean(6), PApagar = r.GetBoolean(7)
                        });
                    }
                }
            }
            return lista;
        }
    }
}
