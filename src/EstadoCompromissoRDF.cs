/*
 * What the RDF needs to know of a commitment's state: its numbers, whether it has needs requests,
 * is paid, authorised, annulled or reversed, and the cases the voice leaves to the screen.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    public class EstadoCompromissoRDF
    {
        public int NumeroRDF { get; set; }
        public int NumeroRequisicao { get; set; }
        public bool TemRN { get; set; }
        public bool FolhaCofre { get; set; }
        public bool Pago { get; set; }
        public bool AutorizadoPagamento { get; set; }
        public bool Anulado { get; set; }
        public bool Estornado { get; set; }
        public bool ExtraOrcamental { get; set; }
        public bool Simplificado { get; set; }
        public bool Ase { get; set; }
        public bool Transicao { get; set; }
        public bool TemIRS { get; set; }
        public bool TemCentrosCusto { get; set; }
        public bool FF541 { get; set; }
        public double TotalComIva { get; set; }
    }
}
