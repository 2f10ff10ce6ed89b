/*
 * Reports a saved payment to the caller: document number, date, form, total, the commitments it
 * covered, and a Falhou text.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Resultado da gravacao de um pagamento, para o corpo da resposta.
    /// </summary>
    public class PagamentoGravado
    {
        public int NumeroDocumento { get; set; }
        public string Data { get; set; }
        public string Forma { get; set; }
        public double Total { get; set; }
        public List<CompromissoAutorizacaoVoz> Compromissos { get; set; } = new List<CompromissoAutorizacaoVoz>();
        public string Falhou { get; set; }
    }
}
