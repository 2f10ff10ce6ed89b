/*
 * Groups a movement type id, cheque number, description and total into one parameter object.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    public class ParametrosFolhaCofre
    {
        public int IdTipoMovimento { get; set; }
        public string NumeroCheque { get; set; }
        public string Descricao { get; set; }
        public double Total { get; set; }
    }
}
