/*
 * One page of the needs requests in one state (por cabimentar, por autorizar): the items, the
 * current page, the page count and the count of all items.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    public class PaginaRNEstado
    {
        public List<ItemRNEstado> Itens { get; set; } = new List<ItemRNEstado>();
        public int Pagina { get; set; }
        public int TotalPaginas { get; set; }
        public int Total { get; set; }
    }

    /// <summary>Uma RN da lista por estado; Estado é o código de RegrasRN.Codigo.</summary>
    public class ItemRNEstado
    {
        public int IdRN { get; set; }
        public int Numero { get; set; }
        public string Data { get; set; }
        public double Total { get; set; }
        public string Estado { get; set; }
        public string Fornecedor { get; set; }
    }
}
