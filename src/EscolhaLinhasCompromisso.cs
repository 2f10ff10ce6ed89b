/*
 * Choosing the lines of a commitment and the lists shown for it: the needs requests whose lines
 * can go into a commitment (QueServem), and pages of any list (Paginar).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    public static class EscolhaLinhasCompromisso
    {
        /// <summary>Uma fonte de financiamento serve quando não está entre as excluídas.</summary>
        public static bool FFServe(string ff, List<string> excluidas)
        {
            return !excluidas.Contains((ff ?? "").Trim());
        }

        /// <summary>
        /// As RNs com as linhas cuja fonte de financiamento serve e cujo fólio está na combo; uma RN sem
        /// nenhuma dessas linhas fica de fora.
        /// </summary>
        public static List<RNParaRequisicao> QueServem(List<RNParaRequisicao> rns, List<string> ffsExcluidas, List<int> foliosCombo)
        {
            foreach (var rn in rns)
                rn.Linhas = rn.Linhas.Where(l => FFServe(l.FF, ffsExcluidas) && foliosCombo.Contains(l.IdFolio)).ToList();
            return rns.Where(rn => rn.Linhas.Count > 0).ToList();
        }

        /// <summary>
        /// A página pedida, posta entre a primeira e a última; uma lista vazia tem uma página.
        /// </summary>
        public static List<T> Paginar<T>(IList<T> lista, int pagina, int tamanho, out int paginaAtual, out int totalPaginas)
        {
            totalPaginas = Math.Max(1, (lista.Count + tamanho - 1) / tamanho);
            paginaAtual = Math.Min(Math.Max(pagina, 1), totalPaginas);
            return lista.Skip((paginaAtual - 1) * tamanho).Take(tamanho).ToList();
        }
    }
}
