/*
 * Holds an edit preview: the receipt id with its values before and after.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    public class PreviaEdicaoRecibo
    {
        public int IdRecibo { get; set; }
        public PreviaRecibo Antes { get; set; }
        public PreviaRecibo Depois { get; set; }
    }
}
