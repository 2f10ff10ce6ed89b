/*
 * Reference tables: funding sources and activities.
 */
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class TabelasService
    {
        public List<DTOFonteFinanciamento> GetListaFontesFinanciamento(int ano)
        {
            return DB.Lista("SELECT PK_FonteFinanciamento, Num_FonteFinanciamento FROM FonteFinanciamento ORDER BY Num_FonteFinanciamento",
                r => new DTOFonteFinanciamento { PK_FonteFinanciamento = r.GetInt32(0), Numero_FonteFianciamento = r.GetString(1) });
        }

        public List<DTOAtividade> GetListaAtividades(int ano)
        {
            return DB.Lista("SELECT PK_Atividade, Num_Atividade FROM Atividade ORDER BY Num_Atividade",
                r => new DTOAtividade { PK_Atividade = r.GetInt32(0), Numero_Atividade = r.GetString(1) });
        }
    }
}
