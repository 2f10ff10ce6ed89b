/*
 * Applies a voice edit request to a receipt summary and tells whether anything changed. Aplicar
 * works on a copy from ParaPrevia, where null texts become empty, and overwrites only the fields
 * the request sends. It calls the procurarFornecedor callback only when the NIF changes and passes
 * DeveProcurarFornecedor. Alterou then compares the copy of the original with the result, field by
 * field.
 */
using System;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// As alterações de um recibo a partir de um pedido: EDITAR RECIBO Nº 65
    /// passar o valor para 1000. Campo que o pedido não mande fica como está.
    /// </summary>
    public static class EdicaoRecibo
    {
        /// <summary>O recibo depois de o pedido ser aplicado.</summary>
        public static PreviaRecibo Aplicar(ReciboResumo atual, PedidoEdicaoRecibo pedido,
            Func<string, EntidadeVoz> procurarFornecedor)
        {
            // Working on a fresh PreviaRecibo leaves atual untouched, so it stays available for
            // the NIF comparison below.
            var r = ParaPrevia(atual);
            if (pedido.Numero != null) r.Numero = pedido.Numero.Trim();
            if (pedido.Data != null) r.Data = pedido.Data.Trim();
            if (pedido.Descricao != null) r.Descricao = pedido.Descricao.Trim();
            if (pedido.Valor.HasValue) r.Valor = UtilService.Arredonda(pedido.Valor.Value, 2);
            if (pedido.Forma != null) r.Forma = pedido.Forma.Trim().ToUpperInvariant();
            if (pedido.NumeroCheque != null) r.NumeroCheque = pedido.NumeroCheque.Trim();
            if (pedido.Nif != null)
            {
                var nifr = pedido.Nif.Replace(" ", "").Trim();
                // All spaces are removed from the new NIF, while the stored one is only trimmed.
                // An unchanged NIF keeps the current supplier.
                if (nifr != (atual.Nif ?? "").Trim())
                {
                    r.Nif = nifr;
                    // A changed NIF clears the supplier id. It stays 0 unless the lookup finds a
                    // supplier with a positive id.
                    r.IdFornecedor = 0;
                    // Com um NIF novo procura-se o fornecedor; se o pedido não
                    // indicar nome, fica o do fornecedor encontrado.
                    var fo = ValidadorRecibo.DeveProcurarFornecedor(nifr) ? procurarFornecedor(nifr) : null;
                    if (fo != null && fo.IdFornecedor > 0)
                    {
                        r.IdFornecedor = fo.IdFornecedor;
                        if (pedido.Nome == null) r.Nome = fo.Nome;
                    }
                }
            }
            // This runs after the NIF step, so a name sent in the request wins over the supplier's
            // name.
            if (pedido.Nome != null) r.Nome = pedido.Nome.Trim();
            // Forma is upper-cased above, so "c" counts as "C". Any other form that is sent clears
            // the cheque number, even one sent in the same request.
            if (pedido.Forma != null && r.Forma != "C") r.NumeroCheque = "";
            return r;
        }

        /// <summary>Se o pedido altera de facto o recibo.</summary>
        public static bool Alterou(PreviaRecibo antes, PreviaRecibo depois)
        {
            // Valor is compared exactly as a double, and strings are compared ordinally.
            // ParaPrevia's empty defaults keep a null from counting as a change.
            return antes.Numero != depois.Numero || antes.Data != depois.Data
                || antes.Nif != depois.Nif || antes.Nome != depois.Nome
                || antes.IdFornecedor != depois.IdFornecedor || antes.Descricao != depois.Descricao
                || antes.Valor != depois.Valor || antes.Forma != depois.Forma
                || antes.NumeroCheque != depois.NumeroCheque;
        }

        public static PreviaRecibo ParaPrevia(ReciboResumo r)
        {
            return new PreviaRecibo
            {
                Numero = r.Numero ?? "", Data = r.Data ?? "", Nif = r.Nif ?? "", Nome = r.Nome ?? "",
                IdFornecedor = r.IdFornecedor, Descricao = r.Descricao ?? "", Valor = r.Valor,
                Forma = r.Forma ?? "", NumeroCheque = r.NumeroCheque ?? ""
            };
        }
    }
}
