/*
 * Holds one entry line of an entries file: an account and description, with the split given as a
 * student count or a percentage.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Uma linha de lançamento (tabela Linha_FicheiroLancamento): a conta,
    /// com a percentagem ou o nº de alunos em que se reparte.</summary>
    public class LinhaLancamentoTipoDetalhe
    {
        public string Conta { get; set; }
        public string Descricao { get; set; }
        public int NumAlunos { get; set; }
        public double Percentagem { get; set; }
    }
}
