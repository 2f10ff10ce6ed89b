/*
 * Choosing the lines of a commitment and the lists shown for it: the needs requests whose lines
 * can go into a commitment (QueServem), pages of any list (Paginar), the lines a request names
 * (Escolher), their values with VAT and share of the cabimento (Valores), and the totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade
{
    public static class EscolhaLinhasCompromisso
    {
        /// <summary>Uma fonte de financiamento serve quando não está entre as excluídas.</summary>
        public static bool FFServe(string ff, List<string> excluidas)
        {
            return !excluidas.Contains((ff ?? "").Trim());
        }

        /// <summary>
        /// As RNs com as linhas cuja fonte de financiamento serve e cujo fólio está na combo; uma RN sem
        /// nenhuma dessas linhas fica de fora.
        /// </summary>
        public static List<RNParaRequisicao> QueServem(List<RNParaRequisicao> rns, List<string> ffsExcluidas, List<int> foliosCombo)
        {
            foreach (var rn in rns)
                rn.Linhas = rn.Linhas.Where(l => FFServe(l.FF, ffsExcluidas) && foliosCombo.Contains(l.IdFolio)).ToList();
            return rns.Where(rn => rn.Linhas.Count > 0).ToList();
        }

        /// <summary>
        /// A página pedida, posta entre a primeira e a última; uma lista vazia tem uma página.
        /// </summary>
        public static List<T> Paginar<T>(IList<T> lista, int pagina, int tamanho, out int paginaAtual, out int totalPaginas)
        {
            totalPaginas = Math.Max(1, (lista.Count + tamanho - 1) / tamanho);
            paginaAtual = Math.Min(Math.Max(pagina, 1), totalPaginas);
            return lista.Skip((paginaAtual - 1) * tamanho).Take(tamanho).ToList();
        }
    
        /// <summary>
        /// As linhas pedidas das RN do fornecedor: uma RN sem linhas ditas leva todas; cada linha é
        /// dita pelo id, pelo número ou pelo produto, e a quantidade, sem ser dita, é a da linha.
        /// </summary>
        public static List<LinhaEscolhida> Escolher(List<RNParaRequisicao> rns, List<PedidoRNCompromisso> relacoes, List<string> erros)
        {
            var escolhidas = new List<LinhaEscolhida>();
            if (relacoes == null || relacoes.Count == 0)
            {
                erros.Add("Diga as RN a requisitar.");
                return escolhidas;
            }
            foreach (var r in relacoes)
            {
                var rn = rns.FirstOrDefault(x => x.Numero == r.Numero);
                if (rn == null)
                {
                    erros.Add("A RN nº " + r.Numero + " não tem linhas autorizadas por requisitar deste fornecedor.");
                    continue;
                }
                if (r.Linhas == null || r.Linhas.Count == 0)
                {
                    escolhidas.AddRange(rn.Linhas.Select(l => new LinhaEscolhida { NumeroRN = rn.Numero, Linha = l, Quantidade = l.Quantidade }));
                    continue;
                }
                foreach (var pedida in r.Linhas)
                {
                    var linha = pedida.IdLinhaRN > 0 ? rn.Linhas.FirstOrDefault(l => l.IdLinhaRN == pedida.IdLinhaRN)
                        : pedida.Linha > 0 ? rn.Linhas.FirstOrDefault(l => l.Linha == pedida.Linha)
                        : rn.Linhas.FirstOrDefault(l => !string.IsNullOrWhiteSpace(pedida.Produto)
                            && AnaliticaRDF.Normalizar(l.Produto).Contains(AnaliticaRDF.Normalizar(pedida.Produto)));
                    if (linha == null)
                    {
                        erros.Add("A RN nº " + rn.Numero + " não tem a linha " + (pedida.Linha > 0 ? pedida.Linha.ToString(CultureInfo.InvariantCulture) : (pedida.Produto ?? "").Trim()) + ".");
                        continue;
                    }
                    double quantidade = pedida.Quantidade ?? linha.Quantidade;
                    if (quantidade <= 0 || quantidade > linha.Quantidade)
                    {
                        erros.Add("A quantidade de " + linha.Produto + " na RN nº " + rn.Numero + " tem de ser maior que zero e até " + linha.Quantidade.ToString(CultureInfo.InvariantCulture) + ".");
                        continue;
                    }
                    escolhidas.Add(new LinhaEscolhida { NumeroRN = rn.Numero, Linha = linha, Quantidade = quantidade });
                }
            }
            return escolhidas;
        }

        /// <summary>
        /// Os valores de uma linha escolhida: o total sem IVA da quantidade, o IVA da taxa do produto e
        /// a parte do cabimento da linha da RN que a quantidade leva.
        /// </summary>
        public static LinhaCompromissoVoz Valores(LinhaEscolhida e, int idIva, double taxaIva, int numeroCabimento, double quantidadeDaLinha)
        {
            double semIva = UtilService.Arredonda(e.Quantidade * e.Linha.PrecoUnitario, 2);
            double iva = UtilService.Arredonda(semIva * taxaIva, 2);
            return new LinhaCompromissoVoz
            {
                NumeroRN = e.NumeroRN, Linha = e.Linha.Linha, IdLinhaRN = e.Linha.IdLinhaRN, IdProduto = e.Linha.IdProduto,
                Produto = e.Linha.Produto, Quantidade = e.Quantidade, PrecoUnitario = e.Linha.PrecoUnitario,
                TotalSemIva = semIva, IdIva = idIva, TaxaIva = taxaIva, ValorIva = iva,
                TotalComIva = UtilService.Arredonda(semIva + iva, 2),
                Cabimento = CabimentoProporcional(e.Linha.ValorCabimentado, quantidadeDaLinha, e.Quantidade),
                NumeroCabimento = numeroCabimento
            };
        }

        /// <summary>A parte do cabimento de uma linha que cabe à quantidade requisitada.</summary>
        public static double CabimentoProporcional(double cabimentoDaLinha, double quantidadeDaLinha, double quantidadeRequisitada)
        {
            return quantidadeDaLinha <= 0 ? 0 : UtilService.Arredonda(cabimentoDaLinha * quantidadeRequisitada / quantidadeDaLinha, 2);
        }

        /// <summary>Os totais da prévia, somados das suas linhas.</summary>
        public static void Totalizar(PreviaCompromissoRN p)
        {
            p.TotalSemIva = UtilService.Arredonda(p.Linhas.Sum(l => l.TotalSemIva), 2);
            p.TotalIva = UtilService.Arredonda(p.Linhas.Sum(l => l.ValorIva), 2);
            p.TotalComIva = UtilService.Arredonda(p.Linhas.Sum(l => l.TotalComIva), 2);
            p.Cabimento = UtilService.Arredonda(p.Linhas.Sum(l => l.Cabimento), 2);
        }

        /// <summary>O aviso quando o compromisso difere do que as linhas tinham cabimentado; null quando são iguais.</summary>
        public static string AvisoCabimento(double totalComIva, double cabimento)
        {
            double diferenca = UtilService.Arredonda(totalComIva - cabimento, 2);
            if (diferenca == 0) return null;
            return "O compromisso " + (diferenca > 0 ? "excede o" : "fica abaixo do") + " cabimento em " + ValidadorOrcamento.Euros(Math.Abs(diferenca)) + ".";
        }
    }
}
