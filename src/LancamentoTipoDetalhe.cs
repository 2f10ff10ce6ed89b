/*
 * Holds the definition of one entries file: its id, acronym, name and the year it was read from,
 * the entry lines it splits into, and the texts of lines that could not be edited. Both lists
 * start empty, so they can be filled without null checks.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Definição de um ficheiro de lançamentos: cabeçalho + linhas.</summary>
    public class LancamentoTipoDetalhe
    {
        public int Id { get; set; }
        public string Sigla { get; set; }
        public string Nome { get; set; }

        /// <summary>Ano em que os dados foram lidos ("" = desconhecido).</summary>
        public string AnoLetivo { get; set; }
        public List<LinhaLancamentoTipoDetalhe> Linhas { get; set; } = new List<LinhaLancamentoTipoDetalhe>();

        /// <summary>Linhas que não foram editáveis.</summary>
        public List<string> Ignoradas { get; set; } = new List<string>();
    }
}
