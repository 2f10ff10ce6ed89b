/*
 * Pairs a chosen real needs-list line with its list number and the quantity to cabimentar in this
 * commitment.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Uma linha da Relação de Necessidades escolhida para ligar ao
    /// compromisso: que RN, que linha, e a quantidade a cabimentar desta vez
    /// — o sobrante fica para um novo compromisso.</summary>
    public class LinhaEscolhida
    {
        public int NumeroRN { get; set; }
        public LinhaRNRequisicao Linha { get; set; }
        public double Quantidade { get; set; }
    }
}
