/*
 * Request and preview shapes for paying a supplier's commitments. Request lines are
 * PedidoCompromissoPagamento objects, and ConfereComPrevia matches each against the stored
 * commitment by its number and its total rounded to the cent. The two preview classes carry
 * totals, lines and shortfalls back for confirmation. Every list starts empty, so a newly built
 * instance never holds a null list.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Corpo do pedido de gravacao de um pagamento: os compromissos do lote e as escolhas do
    /// operador (forma, numero do cheque, movimento, descricao).
    /// </summary>
    public class PedidoPagamento
    {
        public string Fornecedor { get; set; }
        public string Forma { get; set; }
        public string NumeroCheque { get; set; }
        public string NumeroMovimento { get; set; }
        public string Descricao { get; set; }
        public string Data { get; set; }
        public int? NumeroDocumento { get; set; }
        public List<PedidoCompromissoPagamento> Compromissos { get; set; } = new List<PedidoCompromissoPagamento>();
        public string ChaveIdempotencia { get; set; }
    }

    /// <summary>
    /// Uma linha do lote. A gravacao recusa o pedido se faltar o IdCompromisso.
    /// </summary>
    public class PedidoCompromissoPagamento
    {
        public int? NumeroRDF { get; set; }
        /// <summary>
        /// ConfereComPrevia skips this when it is null or not positive; otherwise it must equal the
        /// stored commitment number.
        /// </summary>
        public int? NumeroCompromisso { get; set; }
        /// <summary>
        /// PedidoGravacaoIncompleto rejects an authorisation request when any line has this null or
        /// not positive.
        /// </summary>
        public int? IdCompromisso { get; set; }
        /// <summary>O total com IVA, conferido com o do compromisso antes de gravar.</summary>
        public double? TotalComIva { get; set; }
    }

    /// <summary>
    /// A previa da autorizacao de pagamentos: os compromissos, os que ficam sem fundos e o total.
    /// </summary>
    public class PreviaAutorizacao
    {
        public string Data { get; set; }
        public int NumeroAutorizacao { get; set; }
        public List<CompromissoAutorizacaoVoz> Compromissos { get; set; } = new List<CompromissoAutorizacaoVoz>();
        /// <summary>
        /// Same shape as RegrasAutorizacao.SemFundos returns: every line of a short group, each
        /// repeating the group total and balance.
        /// </summary>
        public List<SemFundosVoz> SemFundos { get; set; } = new List<SemFundosVoz>();
        public double Total { get; set; }
    }

    /// <summary>
    /// A previa do pagamento de um fornecedor.
    /// </summary>
    public class PreviaPagamento
    {
        public string Data { get; set; }
        public string Forma { get; set; }
        public string NumeroCheque { get; set; }
        public string NumeroMovimento { get; set; }
        public string Descricao { get; set; }
        public int NumeroDocumento { get; set; }
        public int IdFornecedor { get; set; }
        public string Fornecedor { get; set; }
        public double Total { get; set; }
        public string ContaTesouraria { get; set; }
        public int FolhasPosteriores { get; set; }
        public List<CompromissoPagamentoVoz> Compromissos { get; set; } = new List<CompromissoPagamentoVoz>();
        public List<LancamentoPagamentoVoz> Lancamentos { get; set; } = new List<LancamentoPagamentoVoz>();
    }
}
