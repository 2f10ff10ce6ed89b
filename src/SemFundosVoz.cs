/*
 * A plain data holder pairing one RDF number, its FF and Atividade with the expense value and the
 * available balance.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Um compromisso sem fundos: o valor da despesa e o saldo disponível.</summary>
    public class SemFundosVoz
    {
        public int NumeroRDF { get; set; }
        public string FF { get; set; }
        public string Atividade { get; set; }
        public double ValorDespesa { get; set; }
        public double Saldo { get; set; }
    }
}
