/*
 * Names one needs list by number and the lines chosen from it, which start as an empty list.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Uma Relação de Necessidades ligada a um compromisso: quais as linhas escolhidas.</summary>
    public class PedidoRNCompromisso
    {
        public int Numero { get; set; }
        public List<PedidoLinhaCompromisso> Linhas { get; set; } = new List<PedidoLinhaCompromisso>();
    }
}
