/*
 * The access types granted to a user beyond the menu profiles (table UtilizadorTipoAcesso):
 * AUTOCAB commits budget by itself, AUTOPAGTO authorises payments.
 */
using System;
using ContabilidadeDAL.DALContab;

namespace ContabilidadeDAL.DAL
{
    public enum TipoAcesso
    {
        AUTOCAB,
        AUTOPAGTO
    }

    public class UtilizadoresService
    {
        public static bool TemAcessoTipoMenu(int idUtilizador, TipoAcesso tipo)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM UtilizadorTipoAcesso WHERE FK_Utilizador = @utilizador AND TipoAcesso = @tipo",
                ("@utilizador", idUtilizador), ("@tipo", tipo.ToString()))) > 0;
        }
    }
}
