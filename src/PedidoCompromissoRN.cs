/*
 * Carries the HTML form request for a commitment tied to real needs lists. It holds the supplier,
 * optional commitment and request numbers, three dates as text, optional RDF data, an idempotency
 * key, and the chosen lists with their lines, which start as an empty list.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Pedido do formulário HTML de compromissos: um compromisso que fica ligado a
    /// Relações de Necessidades reais — as linhas escolhidas, com a quantidade a cabimentar
    /// de cada uma.</summary>
    public class PedidoCompromissoRN
    {
        public int IdFornecedor { get; set; }
        public int? NumeroCompromisso { get; set; }
        public int? NumeroRequisicao { get; set; }
        public string DataCompromisso { get; set; }
        public string DataRequisicao { get; set; }
        public string DataLancamentos { get; set; }
        public PedidoRDFCriacao Rdf { get; set; }
        public string ChaveIdempotencia { get; set; }
        public List<PedidoRNCompromisso> Relacoes { get; set; } = new List<PedidoRNCompromisso>();
    }
}
