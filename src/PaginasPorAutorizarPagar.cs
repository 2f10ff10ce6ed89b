/*
 * Two page envelopes, one for commitments still to authorise and one for authorised commitments
 * still to pay. Each holds the page number, a total count, the page count, the page size and that
 * page's items, typed to its own kind of commitment.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Uma página dos compromissos por autorizar.
    /// </summary>
    public class PaginaPorAutorizar
    {
        public int Pagina { get; set; }
        public int Total { get; set; }
        public int TotalPaginas { get; set; }
        public int Tamanho { get; set; }
        public List<CompromissoAutorizacaoVoz> Itens { get; set; } = new List<CompromissoAutorizacaoVoz>();
    }

    /// <summary>
    /// Uma página dos compromissos autorizados por pagar.
    /// </summary>
    public class PaginaPorPagar
    {
        public int Pagina { get; set; }
        public int Total { get; set; }
        public int TotalPaginas { get; set; }
        public int Tamanho { get; set; }
        public List<CompromissoPagamentoVoz> Itens { get; set; } = new List<CompromissoPagamentoVoz>();
    }
}
