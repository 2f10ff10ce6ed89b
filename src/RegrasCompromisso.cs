/*
 * Pure, stateless rules for creating a supplier commitment by voice: suggested dates, date and
 * blocked-month checks, commitment numbering, NIF and total checks, save-request completeness, and
 * the classification and description texts. String validators answer null when there is nothing to
 * report and otherwise return one user-facing message. List validators answer an empty list when
 * valid, or a single message. The only shared state is the read-only SemData sentinel, and blocked
 * months arrive from the caller as month numbers (1–12) matched against DateTime.Month.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade
{
    public static class RegrasCompromisso
    {
        public const string GrupoMenu = "Movimentos";
        public const string NomeMenu = "Compromissos";

        /// <summary>
        /// User-facing messages. Of these, TotalInvalido, ValideAntes and PedidoIncompleto are the
        /// ones returned by the validators below.
        /// </summary>
        public const string AntesDe2022 = "Nesta versão a voz só cria compromissos a partir de 2022.";
        public const string SemPermissaoCriar = "Sem permissão para criar compromissos.";
        public const string SemPermissaoASE = "Não tem permissões para criar compromisso da contabilidade";
        public const string FornecedorInvalido = "Fornecedor inválido.";
        public const string NifInvalido = "Fornecedor com NIF inválido.";
        public const string DataRequisicaoInferior = "A Data da Requisição não pode ser inferior á data da ultima Requisição";
        public const string ValideAntes = "Valide o compromisso antes de gravar.";
        public const string MesmoNumeroOutroFornecedor = "Já existe este compromisso associado a outro Fornecedor.";
        public const string RequisicaoJaExiste = "Já existe um compromisso com este número de Requisição.";
        public const string TotalInvalido = "O total do compromisso tem de ser superior a 0.";
        public const string PedidoIncompleto = "Pedido de gravação incompleto: valide primeiro.";

        // Data que significa "ainda não há última data no ano".
        static readonly DateTime SemData = new DateTime(1900, 1, 1);

        /// <summary>
        /// O perfil é "Contabilidade ASE" quando algum dos perfis do utilizador tem esse nome.
        /// Só vale na versão ASE; na Inovar ninguém é ASE.
        /// </summary>
        public static bool PerfilContabilidadeASE(IEnumerable<string> perfis, bool inovar)
        {
            if (inovar) return false;
            var lista = perfis ?? Enumerable.Empty<string>();
            // Entries are trimmed and compared case-insensitively, so " contabilidade ase "
            // matches, a null entry counts as empty and a null list gives false.
            return lista.Any(p => string.Equals((p ?? "").Trim(), "CONTABILIDADE ASE", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Data sugerida para um compromisso novo: a última data do ano (ou hoje, se ainda não há nenhuma).
        /// Se essa data cair num mês bloqueado, usa-se a data devolvida por <paramref name="ultimaComMesAberto"/>.
        /// </summary>
        public static DateTime DataCompromissoPorDefeito(DateTime ultima, DateTime hoje, ICollection<int> mesesBloqueados, Func<DateTime, DateTime> ultimaComMesAberto)
        {
            // Example: ultima 01/01/1900 gives today, while ultima 15/03 keeps 15/03.
            var d = ultima.Date == SemData ? hoje.Date : ultima.Date;
            // Today is returned as is, even in a blocked month. Only a past last date is moved,
            // and then ultimaComMesAberto must not be null.
            if (d != hoje.Date && mesesBloqueados != null && mesesBloqueados.Contains(d.Month))
                d = ultimaComMesAberto(d).Date;
            return d;
        }

        /// <summary>Data sugerida para a requisição: a última do ano civil; se ainda não há nenhuma, 31/12 desse ano.</summary>
        public static DateTime DataRequisicaoPorDefeito(DateTime ultima, int anoCivil)
        {
            // A last date from another year, such as the 1900 sentinel with anoCivil 2024, yields
            // 31/12/2024.
            return ultima.Year == anoCivil ? ultima.Date : new DateTime(anoCivil, 12, 31);
        }

        /// <summary>
        /// Data válida quando pertence ao Ano Económico e não é 01/01 de um ano a partir de 2018.
        /// </summary>
        public static List<string> ValidarData(string nome, DateTime? data, int anoCivil)
        {
            if (data == null) return new List<string> { "Data " + nome + " inválida" };
            if (data.Value.Year != anoCivil) return new List<string> { "A Data " + nome + " tem que pertencer ao Ano Económico" };
            // Example with anoCivil 2018: 01/01/2018 is rejected, while 02/01/2018 passes. With
            // anoCivil 2017, 01/01/2017 passes.
            if (data.Value.Month == 1 && data.Value.Day == 1 && data.Value.Year >= 2018)
                return new List<string> { "Não é possivel efetuar registos com data de '" + RegrasRN.DataEcra(data.Value) + "'" };
            return new List<string>();
        }

        /// <summary>
        /// A data dos lançamentos tem de pertencer ao ano económico e não pode ser num mês que já está fechado.
        /// </summary>
        public static List<string> ValidarDataLancamentos(DateTime? data, int anoCivil, ICollection<int> mesesBloqueados)
        {
            // A missing date and a date outside the economic year give the same message. The
            // blocked-month check only runs for a date inside the year.
            if (data == null || data.Value.Year != anoCivil)
                return new List<string> { "Data dos lançamentos inválida" };
            if (mesesBloqueados != null && mesesBloqueados.Contains(data.Value.Month))
                return new List<string> { "Data dos lançamentos inválida (mês bloqueado)" };
            return new List<string>();
        }

        /// <summary>
        /// Num mês bloqueado, pergunta-se a data dos lançamentos em vez de trocar a data do compromisso.
        /// </summary>
        public static string LancamentosNoMesBloqueado(DateTime dataCompromisso)
        {
            return "O mês da data do compromisso (" + RegrasRN.DataEcra(dataCompromisso) + ") está bloqueado: diga a data dos lançamentos, num mês aberto.";
        }

        /// <summary>
        /// Com um número fixo do fornecedor usa-se esse número; sem ele, o seguinte ao último.
        /// </summary>
        public static int NumeroCompromisso(int ultimo, int numeroFixo)
        {
            // Example: ultimo 37 with no fixed number (0 or negative) gives 38, and with fixed
            // number 50 gives 50.
            return numeroFixo > 0 ? numeroFixo : ultimo + 1;
        }

        /// <summary>
        /// Verdadeiro quando o número não é o seguinte ao último usado.
        /// </summary>
        public static bool ForaDaSequencia(int numero, int ultimo)
        {
            return numero != ultimo + 1;
        }

        public static string AvisoNumeroFixo(int numero, int ultimo)
        {
            // Null means no warning. Example: numero 38 with ultimo 37 returns null, and numero 50
            // with ultimo 37 returns the text.
            if (!ForaDaSequencia(numero, ultimo)) return null;
            return "O nº de compromisso " + numero + " é o número fixo do fornecedor (o último usado foi o " + ultimo + ").";
        }

        /// <summary>
        /// Aviso para quando os números da Base de Dados deixam de ser os que o pré-visualizador mostrou.
        /// </summary>
        public static string NumerosMudaram(int compromisso, int requisicao)
        {
            return "Entretanto foram gravados outros compromissos: o compromisso passa a ser o nº " + compromisso
                + " e a requisição o nº " + requisicao + ". Prepare de novo o compromisso.";
        }

        public static bool NifValido(string nif)
        {
            var s = nif ?? "";
            // Empty, blank or any non-digit input is refused here before UtilService.ValidaNIF is
            // called. For example, "123 456 789" or "PT123456789" never reach it.
            if (s.Trim() == "" || s.Contains(" ") || !s.All(char.IsDigit)) return false;
            return UtilService.ValidaNIF(s, false);
        }

        public static string ValidarTotal(double totalComIva)
        {
            // Zero is rejected as well as negatives, so only a strictly positive total returns
            // null.
            return totalComIva <= 0 ? TotalInvalido : null;
        }

        /// <summary>
        /// Antes de tocar na Base de Dados, confirma que o pedido de gravação vem do previsualizador
        /// completo — pedido vazio ou só com o total é rejeitado.
        /// </summary>
        public static string PedidoGravacaoIncompleto(PedidoCompromissoRN pedido)
        {
            // Checks run in a fixed order and the first failure wins. A null request or missing
            // dates, relations or lines give PedidoIncompleto, while missing or non-positive
            // commitment, requisition or RDF numbers give ValideAntes.
            if (pedido == null) return PedidoIncompleto;
            if (pedido.NumeroCompromisso == null || pedido.NumeroCompromisso <= 0
                || pedido.NumeroRequisicao == null || pedido.NumeroRequisicao <= 0)
                return ValideAntes;
            if (string.IsNullOrWhiteSpace(pedido.DataCompromisso) || string.IsNullOrWhiteSpace(pedido.DataRequisicao)
                || string.IsNullOrWhiteSpace(pedido.DataLancamentos)) return PedidoIncompleto;
            if (pedido.Relacoes == null || pedido.Relacoes.Count == 0) return PedidoIncompleto;
            foreach (var rel in pedido.Relacoes)
            {
                if (rel == null || rel.Linhas == null || rel.Linhas.Count == 0) return PedidoIncompleto;
                foreach (var l in rel.Linhas)
                {
                    // Every line of every relation needs a positive IdLinhaRN and a positive
                    // quantity, and one bad line rejects the whole request.
                    if (l == null || l.IdLinhaRN <= 0 || l.Quantidade == null || l.Quantidade.Value <= 0) return PedidoIncompleto;
                }
            }
            // The RDF block is optional, and its fields are only checked when it is present.
            if (pedido.Rdf != null)
            {
                var rdf = pedido.Rdf;
                if (rdf.NumeroRDF == null || rdf.NumeroRDF <= 0) return ValideAntes;
                if (string.IsNullOrWhiteSpace(rdf.DataRDF) || string.IsNullOrWhiteSpace(rdf.TipoConta) || string.IsNullOrWhiteSpace(rdf.Conta))
                    return PedidoIncompleto;
                // Classe 6 precisa do tipo de lançamento.
                var c = (rdf.Conta ?? "").Replace(".", "").Replace(" ", "").Trim();
                if (c.StartsWith("6", StringComparison.Ordinal) && (rdf.IdLancamentoTipo == null || rdf.IdLancamentoTipo <= 0))
                    return PedidoIncompleto;
            }
            // Null means the request is complete enough to go to the database.
            return null;
        }

        public static string DataRequisicaoDiferente(string dataOriginal)
        {
            return "A Data da Requisição não pode ser diferente de " + dataOriginal;
        }

        /// <summary>
        /// Classificação da combo: antes de 2023 fica como está; a partir de 2023 ficam os 8 primeiros
        /// carateres seguidos da alínea e da subalínea.
        /// </summary>
        public static string ClassificacaoDaCombo(string classificacao, string alinea, string subAlinea, int ano)
        {
            var c = (classificacao ?? "").Trim();
            if (ano < 2023) return c;
            // Example for 2023: "02.01.01.A0" with alinea "B" and subAlinea "1" gives
            // "02.01.01B1". A value of 8 characters or fewer is kept whole before appending.
            var stripped = c.Length > 8 ? c.Substring(0, 8) : c;
            return stripped + alinea + subAlinea;
        }

        /// <summary>
        /// Classificação para os lançamentos: a da combo; quando esta é "04.08.02", acrescenta-se
        /// a alínea e a subalínea.
        /// </summary>
        public static string ClassificacaoParaLancamentos(string classificacao, string alinea, string subAlinea, int ano)
        {
            var c = ClassificacaoDaCombo(classificacao, alinea, subAlinea, ano);
            // The combo rule is applied first, and the result is extended only when it equals
            // "04.08.02" exactly. Example for 2022: "04.08.02" with "A" and "0" gives
            // "04.08.02A0".
            return c == "04.08.02" ? c + alinea + subAlinea : c;
        }

        /// <summary>Descrição dos lançamentos do compromisso: "Comp. Nº 38 - Fornecedor".</summary>
        public static string DescricaoLancamentos(int numero, string fornecedor)
        {
            // Differs from DescricaoMovimento only in the dot after "Comp", so the two texts are
            // not interchangeable.
            return "Comp. Nº " + numero + " - " + (fornecedor ?? "").Trim();
        }

        /// <summary>Descrição do movimento: "Comp Nº 38 - Fornecedor".</summary>
        public static string DescricaoMovimento(int numero, string fornecedor)
        {
            return "Comp Nº " + numero + " - " + (fornecedor ?? "").Trim();
        }
    }
}
