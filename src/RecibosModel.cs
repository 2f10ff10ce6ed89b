/*
 * Data shapes for listing, filtering, creating, editing and deleting receipts by voice.
 * PedidoEdicaoRecibo makes Valor nullable and leaves its texts as nullable references;
 * EdicaoRecibo.Aplicar reads null in any of these as "keep the current value". PedidoRecibo, by
 * contrast, always carries a Valor.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>Os recibos de um leque de datas, uma página e a soma dos valores.</summary>
    public class PaginaRecibos
    {
        public int Total { get; set; }
        public double SomaValores { get; set; }
        public int Pagina { get; set; }
        public int TotalPaginas { get; set; }
        public int Tamanho { get; set; }
        /// <summary>
        /// Both lists start empty, so a page with no results needs no null check.
        /// </summary>
        public List<ReciboResumo> Itens { get; set; } = new List<ReciboResumo>();
        /// <summary>As entidades, com quantos recibos tem cada uma.</summary>
        public List<EntidadeContagem> Entidades { get; set; } = new List<EntidadeContagem>();
    }

    /// <summary>
    /// One entity name and how many receipts belong to it.
    /// </summary>
    public class EntidadeContagem { public string Nome { get; set; } public int Quantidade { get; set; } }

    /// <summary>Filtros da consulta de recibos: texto, datas, valores, forma e número.</summary>
    public class FiltroRecibos
    {
        public string Texto { get; set; }
        public string DataDe { get; set; }
        public string DataAte { get; set; }
        /// <summary>
        /// These bounds are nullable, so an absent bound differs from a bound of zero.
        /// </summary>
        public double? ValorMin { get; set; }
        public double? ValorMax { get; set; }
        public string Forma { get; set; }
        public string Numero { get; set; }
        public int Pagina { get; set; }
        public int Tamanho { get; set; }
    }

    /// <summary>Pedido de apagar um recibo.</summary>
    public class PedidoApagarRecibo
    {
        public int IdRecibo { get; set; }
        public string ChaveIdempotencia { get; set; }
    }

    /// <summary>Pedido de criar um recibo.</summary>
    public class PedidoRecibo
    {
        public string Numero { get; set; }
        public string Data { get; set; }
        public string Nif { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Not nullable, so a create request without a value carries 0.
        /// </summary>
        public double Valor { get; set; }
        public string Forma { get; set; }
        public string NumeroCheque { get; set; }
        public string ChaveIdempotencia { get; set; }
    }

    /// <summary>Pedido de editar um recibo; o campo que vier a null fica como está.</summary>
    public class PedidoEdicaoRecibo
    {
        public int IdRecibo { get; set; }
        public string Numero { get; set; }
        public string Data { get; set; }
        public string Nif { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Nullable, unlike PedidoRecibo.Valor, so Aplicar's HasValue test can tell a missing value
        /// from zero.
        /// </summary>
        public double? Valor { get; set; }
        public string Forma { get; set; }
        public string NumeroCheque { get; set; }
        public string ChaveIdempotencia { get; set; }
    }
}
