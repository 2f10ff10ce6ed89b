/*
 * Turns spoken supplier text into one supplier, or into an error message for the user. Classificar
 * decides how Resolver searches: a nine-digit number goes to the NIF lookup, any other number to a
 * lookup by id, and any other text to a name search. The candidates from that name search are then
 * narrowed by Escolher. The set of suppliers with pending items is requested through the pendentes
 * callback only when a name matches several suppliers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Resolução de fornecedores a partir do texto falado.
    /// </summary>
    public static class ResolucaoFornecedor
    {
        public enum TipoTexto { Nome, Nif, Id }

        /// <summary>
        /// Como se classifica o texto: nome, NIF ou identificador. Um número de
        /// 9 dígitos é NIF; os outros números são o identificador do fornecedor.
        /// </summary>
        public static TipoTexto Classificar(string texto, out int numero)
        {
            numero = 0;
            // Spaces are removed before the digit test, so "123 456 789" becomes nine digits and
            // is a NIF, while "42" is an id. Digits that overflow int make TryParse fail, and the
            // text is then treated as a name with numero reset to 0. Leading zeros count toward
            // the nine digits but vanish from numero.
            var t = (texto ?? "").Trim().Replace(" ", "");
            if (t.Length > 0 && t.All(ch => ch >= '0' && ch <= '9')
                && int.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out numero))
                return t.Length == 9 ? TipoTexto.Nif : TipoTexto.Id;
            numero = 0;
            return TipoTexto.Nome;
        }

        /// <summary>
        /// O utilizador chama o fornecedor por um nome, pelo NIF ou pelo
        /// identificador. Havendo vários com o mesmo nome, prefere o que tem
        /// algo pendente.
        /// </summary>
        public static FornecedorRN Resolver(ContextoOperacao ctx, string texto,
            Func<ISet<int>> pendentes, string descricaoPendentes, out string erro)
        {
            erro = null;
            var q = (texto ?? "").Trim();
            int n;
            var tipo = Classificar(q, out n);
            if (tipo == TipoTexto.Nif)
            {
                var fo = new FornecedorService().GetDadosFornecedorPeloNIF(n);
                // A result whose PK_Fornecedor is 0 counts as not found, the same as null.
                if (fo == null || fo.PK_Fornecedor == 0)
                {
                    erro = "Não encontrei nenhum fornecedor com o NIF " + q.Replace(" ", "") + ".";
                    return null;
                }
                return new FornecedorRN { IdFornecedor = fo.PK_Fornecedor, Nome = (fo.Nome_Fornecedor ?? "").Trim() };
            }
            if (tipo == TipoTexto.Id)
            {
                var fo = new CatalogoCompromissos(ctx).Fornecedor(n);
                if (fo == null) { erro = "Não encontrei o fornecedor nº " + n + "."; return null; }
                return new FornecedorRN { IdFornecedor = fo.PK_Fornecedor, Nome = (fo.Nome_Fornecedor ?? "").Trim() };
            }
            var candidatos = new CatalogoCompromissos(ctx).Fornecedores(q);
            // The first pass ignores pending items. The second pass runs only if the first fails
            // with more than one candidate; it calls pendentes(), and its erro replaces the first
            // one.
            var f = Escolher(candidatos, q, null, descricaoPendentes, out erro);
            if (f != null || candidatos.Count <= 1) return f;
            // Mesmo nome em vários fornecedores: preferir o que tem algo pendente.
            return Escolher(candidatos, q, pendentes(), descricaoPendentes, out erro);
        }

        /// <summary>
        /// A parte pura da escolha de entre fornecedores: o nome é único se houver um
        /// só, ou um com esse nome escrito exatamente; havendo mais, prefere o que
        /// está no conjunto dos que têm algo pendente; se ainda houver vários, pergunta.
        /// </summary>
        public static FornecedorRN Escolher(List<FornecedorRN> candidatos, string texto,
            ISet<int> comPendentes, string descricaoPendentes, out string erro)
        {
            erro = null;
            var q = (texto ?? "").Trim();
            var cs = candidatos ?? new List<FornecedorRN>();
            if (cs.Count == 0) { erro = "Não encontrei o fornecedor " + q + "."; return null; }
            // A single candidate is accepted even when its name differs from the spoken text.
            if (cs.Count == 1) return cs[0];
            var dito = AnaliticaRDF.Normalizar(q);
            // Both sides are compared after AnaliticaRDF.Normalizar. Two or more equal names fall
            // through to the pending filter.
            var iguais = cs.Where(f => AnaliticaRDF.Normalizar(f.Nome) == dito).ToList();
            if (iguais.Count == 1) return iguais[0];
            if (comPendentes != null)
            {
                var com = cs.Where(f => comPendentes.Contains(f.IdFornecedor)).ToList();
                if (com.Count == 1) return com[0];
                if (com.Count == 0) { erro = "Nenhum dos fornecedores com " + q + " tem " + descricaoPendentes + "."; return null; }
                // Several suppliers with pending items narrow the list that the question names.
                cs = com;
            }
            // At most five names are listed, joined by AutorizacaoAcessService.Juntar.
            erro = "Há vários fornecedores com " + q + ": "
                + AutorizacaoAcessService.Juntar(cs.Take(5).Select(f => (f.Nome ?? "").Trim()).ToList()) + ". Diga qual.";
            return null;
        }
    }
}
