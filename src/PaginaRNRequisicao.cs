/*
 * Holds one page of needs lists for one supplier: the total count, the current page, the page
 * count, the page size chosen by the client, and the items, which start as an empty list.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Página de Relações de Necessidades (requisição) de um fornecedor, para o cliente
    /// HTML (acessibilidade). ``Tamanho`` é o tamanho da página escolhido no cliente.</summary>
    public class PaginaRNRequisicao
    {
        public string Fornecedor { get; set; }
        public int Total { get; set; }
        public int Pagina { get; set; }
        public int TotalPaginas { get; set; }
        public int Tamanho { get; set; }
        public List<RNParaRequisicao> Itens { get; set; } = new List<RNParaRequisicao>();
    }
}
