/*
 * The actions a voice-assistant menu permission is checked for (see PermissoesMenuVoz).
 */
namespace ContabilidadeDAL.Acessibilidade
{
    public enum AcaoMenu
    {
        Criar,
        Editar,
        Gravar,
        Apagar,
        Ver
    }
}
