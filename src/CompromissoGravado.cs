/*
 * Holds what the commitment extraction saved: the commitment id and number, the requisition and
 * RDF numbers, the total with VAT, and a Falhou text.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// O que ficou gravado na extração do compromisso.
    /// </summary>
    public class CompromissoGravado
    {
        public int IdCompromisso { get; set; }
        public int NumeroCompromisso { get; set; }
        public int NumeroRequisicao { get; set; }
        public int NumeroRDF { get; set; }
        public string Falhou { get; set; }
        public double TotalComIva { get; set; }
    }
}
