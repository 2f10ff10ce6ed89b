/*
 * The budget sheets (fólios) of a school and year, with their funding source and activity.
 */
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class FolioService
    {
        public List<DTOFolio> GetFolios(int idEscola, int ano, bool apenasAtivos = false)
        {
            return DB.Lista("SELECT f.PK_Folio, f.Tipo_Folio, f.Descricao_Folio, f.FK_FonteFinanciamento, ff.Num_FonteFinanciamento, f.FK_Atividade, a.Num_Atividade, f.Ativo "
                    + "FROM Folio f JOIN FonteFinanciamento ff ON ff.PK_FonteFinanciamento = f.FK_FonteFinanciamento JOIN Atividade a ON a.PK_Atividade = f.FK_Atividade "
                    + "WHERE f.FK_Escola = @escola AND f.Ano = @ano AND (f.Ativo = 1 OR @apenasAtivos = 0) ORDER BY f.Tipo_Folio",
                r => new DTOFolio
                {
                    PK_Folio = r.GetInt32(0), Tipo_Folio = r.GetInt32(1), Descricao_Folio = r.GetString(2),
                    FK_FonteFinanciamento = r.GetInt32(3), Descricao_FonteFinanciamento = r.GetString(4),
                    FK_Atividade = r.GetInt32(5), Descricao_Atividade = r.GetString(6), Ativo = r.GetBoolean(7)
                },
                ("@escola", idEscola), ("@ano", ano), ("@apenasAtivos", apenasAtivos));
        }
    }
}
