/*
 * Carries a one-shot RDF request: the commitment it belongs to, the RDF and invoice data, the
 * entity type and account, the entries file, a default-analytic flag and an optional total with
 * VAT. It also holds per-line totals and per-record RDF fields. Both lists start empty, so a
 * request without them deserializes with empty collections.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Pedido do RDF acessível (ecrã Faturação Fornecedores), de uma só vez: os
    /// dados do RDF (número, data, fatura, Tipo/Conta de entidade, ficheiro de lançamentos)
    /// e, por linha, o total.</summary>
    public class PedidoRDF
    {
        public int NumeroCompromisso { get; set; }
        /// <summary>Filtra a pesquisa pelo nome do fornecedor do compromisso.</summary>
        public string Fornecedor { get; set; }
        public int? IdCompromisso { get; set; }
        public int? NumeroRDF { get; set; }
        public string DataRDF { get; set; }
        public string NumeroFatura { get; set; }
        public string DataFatura { get; set; }
        public string TipoConta { get; set; }
        public string Conta { get; set; }
        public int? IdLancamentoTipo { get; set; }
        public string LancamentoTipo { get; set; }
        public bool AnaliticaPorDefeito { get; set; }
        public double? TotalComIva { get; set; }
        public string ChaveIdempotencia { get; set; }
        public List<PedidoLinhaRDF> Linhas { get; set; } = new List<PedidoLinhaRDF>();
        public List<PedidoRegistoRDF> Registos { get; set; } = new List<PedidoRegistoRDF>();
    }
}
