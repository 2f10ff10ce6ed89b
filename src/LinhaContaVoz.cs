/*
 * Holds one working entry of the entries plan: an account and the amount it takes.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Linha de TRABALHO do plano de lançamentos: a conta e o valor
    /// do registo.</summary>
    public class LinhaContaVoz
    {
        public string Conta { get; set; }
        public double Valor { get; set; }
    }
}
