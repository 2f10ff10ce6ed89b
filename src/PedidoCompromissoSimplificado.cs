/*
 * Carries the request for a commitment built from simplified records. It holds the supplier,
 * optional commitment and request numbers, dates as text including the RDF date, an idempotency
 * key, and one record per line, which start as an empty list.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Pedido de um compromisso com registos simplificados — uma
    /// Relação de Necessidades e um Compromisso por cada linha.</summary>
    public class PedidoCompromissoSimplificado
    {
        public int IdFornecedor { get; set; }
        public int? NumeroCompromisso { get; set; }
        public int? NumeroRequisicao { get; set; }
        public string DataCompromisso { get; set; }
        public string DataRequisicao { get; set; }
        public string DataLancamentos { get; set; }
        public string DataRDF { get; set; }
        public string ChaveIdempotencia { get; set; }
        public List<PedidoRegistoSimplificado> Registos { get; set; } = new List<PedidoRegistoSimplificado>();
    }
}
