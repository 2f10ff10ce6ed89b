/*
 * Carries one activity's key and number, as TabelasService.GetListaAtividades reads them.
 */
namespace ContabilidadeDAL.DALDTOs
{
    public class DTOAtividade
    {
        public int PK_Atividade { get; set; }
        public string Numero_Atividade { get; set; }
    }
}
