/*
 * The requesters (table Requisitante) linked to a user of the program.
 */
using System;
using ContabilidadeDAL.DALContab;

namespace ContabilidadeDAL.DAL
{
    public class RequisitantesService
    {
        /// <summary>O requisitante ligado ao utilizador, ou 0.</summary>
        public int GetPKRequisitantePeloUtilizador(int idUtilizador)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(PK_Requisitante), 0) FROM Requisitante WHERE FK_Utilizador = @utilizador AND @utilizador > 0", ("@utilizador", idUtilizador)));
        }
    }
}
