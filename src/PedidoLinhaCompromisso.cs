/*
 * Identifies a chosen needs-list line by its id and line number, with the product text and an
 * optional quantity to cabimentar.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Linha escolhida de uma Relação de Necessidades para ligar ao compromisso.
    /// Identifica-se pela linha da RN, com a quantidade a cabimentar.</summary>
    public class PedidoLinhaCompromisso
    {
        public int IdLinhaRN { get; set; }
        public int Linha { get; set; }
        public string Produto { get; set; }
        public double? Quantidade { get; set; }
    }
}
