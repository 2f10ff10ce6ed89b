/*
 * Holds one page of the entries-file listing: the page number, the total count and the items,
 * which start as an empty list.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Uma página da lista de ficheiros de lançamentos (Cabec_FicheiroLancamento).</summary>
    public class PaginaLancamentosTipo
    {
        public int Pagina { get; set; }
        public int Total { get; set; }
        public List<LancamentoTipoVoz> Itens { get; set; } = new List<LancamentoTipoVoz>();
    }
}
