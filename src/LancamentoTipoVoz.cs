/*
 * Carries the header of one entries file, reduced to id, acronym and name, for a listing item.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Um ficheiro de lançamentos (Cabec_FicheiroLancamento do ano) —
    /// só o essencial, para a voz e para o HTML.</summary>
    public class LancamentoTipoVoz
    {
        public int Id { get; set; }
        public string Sigla { get; set; }
        public string Nome { get; set; }
    }
}
