/*
 * Carries an authorisation request: supplier, date text, batch number and commitment lines;
 * PedidoGravacaoIncompleto checks the date, the number and each line's identifier before saving.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Corpo do pedido de autorizacao de pagamentos: um lote de compromissos existentes.
    /// </summary>
    public class PedidoAutorizacao
    {
        public string Fornecedor { get; set; }
        public string Data { get; set; }
        public int? NumeroAutorizacao { get; set; }
        public List<PedidoCompromissoPagamento> Compromissos { get; set; } = new List<PedidoCompromissoPagamento>();
        public string ChaveIdempotencia { get; set; }
    }
}
