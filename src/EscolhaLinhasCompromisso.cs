/*
 * Choosing the lines of a commitment and the lists shown for it; Paginar cuts any list into pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    public static class EscolhaLinhasCompromisso
    {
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
