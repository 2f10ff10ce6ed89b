/*
 * One access setting of a menu for a profile, as stored in the configuracaodeAcesso table.
 */
namespace ContabilidadeDAL.DALDTOs
{
    public class configuracaodeAcesso
    {
        public string NomePerfil { get; set; }
        public string DescMenuPai { get; set; }
        public string DescSubMenu { get; set; }
        public bool AcessoTotal { get; set; }
        public bool Visivel { get; set; }
        public bool PCriar { get; set; }
        public bool PEditar { get; set; }
        public bool PApagar { get; set; }
    }
}
