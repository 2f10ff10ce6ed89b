/*
 * Reference tables: funding sources, activities and the school's requesters.
 */
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    /// <summary>
    /// Each rule in the `Valor(...) ?? default` pattern below also holds here: the rows come back
    /// as plain DTOs through DB.Lista, with one new connection per call.
    /// </summary>
    public class TabelasService
    {
        /// <summary>
        /// Returns every row of FonteFinanciamento, whatever the year, ordered by
        /// Num_FonteFinanciamento; the number is read with GetString, so a NULL number makes the
        /// read fail.
        /// </summary>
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

        public List<DTORequisitante> GetListaRequisitantes(int idEscola, bool apenasAtivos)
        {
            return DB.Lista("SELECT PK_Requisitante, Nome_Requisitante, CodigoInterno, Ativo FROM Requisitante WHERE FK_Escola = @escola AND (Ativo = 1 OR @apenasAtivos = 0) ORDER BY Nome_Requisitante",
                r => new DTORequisitante { PK_Requisitante = r.GetInt32(0), Nome_Requisitante = r.GetString(1), _CodigoInterno = r.GetString(2), Requisitante_Ativo = r.GetBoolean(3) },
                ("@escola", idEscola), ("@apenasAtivos", apenasAtivos));
        }
    }
}
