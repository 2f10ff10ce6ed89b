/*
 * Carries one simplified record of the request: a description and value, the line's optional
 * folio, rubric and requester ids and texts, and optional RDF data, which is null when the line
 * has no invoice.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Um registo simplificado — na realidade <b>linha</b> — de realização:
    /// descrição, <c>Valor</c>, folio, rubrica e requisitante da linha e, opcionalmente,
    /// os dados do RDF.</summary>
    public class PedidoRegistoSimplificado
    {
        public string Descricao { get; set; }
        public double Valor { get; set; }
        public int? IdFolio { get; set; }
        public int? Folio { get; set; }
        public int? IdClassificacao { get; set; }
        public string Rubrica { get; set; }
        public int? IdRequisitante { get; set; }
        public string Requisitante { get; set; }
        public PedidoRDFCriacao Rdf { get; set; }
    }
}
