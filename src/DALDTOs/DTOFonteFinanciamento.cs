/*
 * Holds one funding source: its integer key and its number kept as text.
 */
namespace ContabilidadeDAL.DALDTOs
{
    public class DTOFonteFinanciamento
    {
        public int PK_FonteFinanciamento { get; set; }
        public string Numero_FonteFianciamento { get; set; }
    }
}
