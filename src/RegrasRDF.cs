using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// "Que compromissos podem ir ao RDF por voz, e em que estado o deixo".
    /// Recusas, valores por defeito, validações e mensagens do RDF.
    /// </summary>
    public static class RegrasRDF
    {
        public const string JaTemRDF = "O compromisso já tem RDF.";
        public const string SemRequisicao = "O compromisso não tem requisição; o RDF sem requisição faz-se no ecrã.";
        public const string RDFJaExiste = "Já existe um compromisso com este número de RDF";
        public const string DataInferior = "A Data do Documento não pode ser inferior á data do ultimo Documento";
        public const string MesBloqueado = "Não foi possível gravar devido ao mês respetivo estar bloqueado.";
        public const string TotalFatura = "O Valor Total da Fatura não coincide com os valores da Conta SNC";
        public const string TotalPorTipo = "O Valor Total da Fatura não coincide com os valores da Conta SNC (por tipo de lançamento)";
        public const string TotalConta2 = "O Valor Total do RDF não coincide com os valores da Conta 2";
        public const string TotalDebitoCredito = "O Total Débito é diferente do Total Crédito";
        public const string SemAnalitica = "Não indicou as contas da analítica";
        public const string ContaInvalida = "A conta não é válida para o compromisso";

        // As recusas e conversas do RDF por voz.
        public const string RecusaPago = "O compromisso já foi pago ou está numa folha de cofre; o RDF faz-se no ecrã.";
        public const string RecusaAutorizado = "O compromisso já tem o pagamento autorizado; o RDF faz-se no ecrã.";
        public const string RecusaAnulado = "O compromisso está anulado.";
        public const string RecusaEstornado = "O compromisso está estornado; o RDF faz-se no ecrã.";
        public const string RecusaExtraOrcamental = "O compromisso é extra-orçamental; o RDF faz-se no ecrã.";
        public const string RecusaSimplificado = "O compromisso é simplificado; o RDF faz-se no ecrã.";
        public const string RecusaAse = "O compromisso é do ASE; o RDF faz-se no ecrã.";
        public const string RecusaTransicao = "O compromisso é de transição; o RDF faz-se no ecrã.";
        public const string RecusaIRS = "O compromisso tem retenção de IRS; o RDF faz-se no ecrã.";
        public const string RecusaCentrosCusto = "O compromisso tem centros de custo; o RDF faz-se no ecrã.";
        public const string RecusaFF541 = "O compromisso é da fonte de financiamento 541; o RDF faz-se no ecrã.";
        public const string RecusaTotal = "O total do compromisso tem de ser superior a 0.";
        public const string SoUmaForma = "Diga o valor de cada linha ou o total da fatura, não os dois.";
        public const string VariasLinhas = "Há mais do que uma linha: diga o valor de cada linha.";
        public const string SimplificadoSoGastosOuAtivos = "No compromisso simplificado o RDF só aceita gastos ou ativos fixos.";
        public const string SimplificadoSemOutroValor = "No compromisso simplificado o valor de cada RDF é o do registo; não se diz outro valor.";
        public const string SimplificadoSemAse = "O RDF no compromisso simplificado só se faz por voz nas escolas com o Inovar ASE; faça-o no ecrã.";
        public const string RDFEmTodosOsRegistos = "Com RDF, todos os registos levam o RDF: diga-o em todos.";
        public const string SemProdutos = "O compromisso não tem produtos.";

        // Os tipos de lançamento do RDF.
        const string Rdf = "RDF";
        const string RdfTransfarm = "RDFTRANSFARM";
        const string RdfRelNec = "RDFRELNEC";
        const string RdfLibertMont = "RDFLIBERTMONT";

        /// <summary>
        /// A primeira fronteira: as recusas que se sabem da leitura do
        /// compromisso, antes de preencher nada.
        /// </summary>
        public static string Recusa(EstadoCompromissoRDF e)
        {
            if (e == null) return SemRequisicao;
            if (e.NumeroRDF > 0) return JaTemRDF;
            if (e.Anulado) return RecusaAnulado;
            if (e.NumeroRequisicao <= 0 || !e.TemRN) return SemRequisicao;

            if (e.Estornado) return RecusaEstornado;
            if (e.FolhaCofre || e.Pago) return RecusaPago;
            if (e.AutorizadoPagamento) return RecusaAutorizado;
            if (e.ExtraOrcamental) return RecusaExtraOrcamental;
            if (e.Simplificado) return RecusaSimplificado;
            if (e.Ase) return RecusaAse;
            if (e.Transicao) return RecusaTransicao;
            if (e.TemIRS) return RecusaIRS;
            if (e.TemCentrosCusto) return RecusaCentrosCusto;
            if (e.FF541) return RecusaFF541;
            if (e.TotalComIva <= 0) return RecusaTotal;
            return null;
        }

        /// <summary>
        /// Data de defeito: hoje, ou 31/12 do ano civil se hoje já passou desse
        /// ano; nunca anterior à última data válida.
        /// </summary>
        public static DateTime DataPorDefeito(DateTime hoje, int anoCivil, DateTime? ultimaValida)
        {
            var data = hoje.Date;
            if (data.Year > anoCivil) data = new DateTime(anoCivil, 12, 31);
            if (ultimaValida.HasValue && data < ultimaValida.Value.Date) data = ultimaValida.Value.Date;
            return data;
        }

        public static string MesBloqueadoPedeData(DateTime data)
        {
            return string.Format("O mês de {0} está bloqueado. Diga outra data para o RDF.", RegrasRN.DataEcra(data));
        }

        /// <summary>
        /// As recusas da data do documento e do mês bloqueado.
        /// </summary>
        public static List<string> ValidarData(DateTime? data, int anoCivil,
            ICollection<int> mesesBloqueados)
        {
            var erros = RegrasCompromisso.ValidarData("do Documento", data, anoCivil);
            if (erros.Count == 0 && data.HasValue && mesesBloqueados != null
                && mesesBloqueados.Contains(data.Value.Month))
            {
                erros.Add(MesBloqueadoPedeData(data.Value));
            }
            return erros;
        }

        public static string ValidarDataFatura(string dataFatura)
        {
            // Vazia, passa.
            if (string.IsNullOrWhiteSpace(dataFatura)) return null;
            DateTime d;
            return DateTime.TryParseExact(dataFatura.Trim(), "yyyy-MM-dd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                ? null : "Data da fatura inválida";
        }

        /// <summary>
        /// Defeito do tipo de conta pela rubrica: rubrica 07... → ativo,
        /// outras → gastos.
        /// </summary>
        public static string TipoContaPorDefeito(string rubrica)
        {
            var r = (rubrica ?? "").Replace(".", "").Replace(" ", "");
            return r.StartsWith("07", StringComparison.Ordinal) ? "ativo" : "gastos";
        }

        /// <summary>
        /// A conta sem pontos nem espaços.
        /// </summary>
        static string SemSeparadores(string conta)
        {
            return (conta ?? "").Replace(".", "").Replace(" ", "").Trim();
        }

        /// <summary>
        /// A validação das contas por tipo:
        /// gastos = 6; ativo = 43 ou 44 (438/439/448/449 não);
        /// existências = 31.
        /// </summary>
        public static bool ContaAceite(string tipo, string conta)
        {
            var c = SemSeparadores(conta);
            if (c.Length == 0) return false;
            switch ((tipo ?? "").Trim().ToLowerInvariant())
            {
                case "gastos":
                    return c.StartsWith("6", StringComparison.Ordinal);
                case "existencias":
                    return c.StartsWith("31", StringComparison.Ordinal);
                case "ativo":
                    if (!c.StartsWith("43", StringComparison.Ordinal)
                        && !c.StartsWith("44", StringComparison.Ordinal)) return false;
                    return !(c.StartsWith("438", StringComparison.Ordinal)
                        || c.StartsWith("439", StringComparison.Ordinal)
                        || c.StartsWith("448", StringComparison.Ordinal)
                        || c.StartsWith("449", StringComparison.Ordinal));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Quanto tem cada linha depois de "mude o valor da linha um para mil
        /// euros". Um valor por linha é sem IVA e soma-lhe o IVA da
        /// linha; o total da fatura é com IVA e só vale com uma linha.
        /// </summary>
        public static List<string> AplicarOutroValor(List<LinhaRDFVoz> linhas, PedidoRDF pedido)
        {
            var erros = new List<string>();
            if (linhas == null || pedido == null) return erros;
            var porLinha = pedido.Linhas != null && pedido.Linhas.Count > 0;
            var porTotal = pedido.TotalComIva.HasValue;
            if (!porLinha && !porTotal) return erros;
            if (porLinha && porTotal) { erros.Add(SoUmaForma); return erros; }

            if (porTotal)
            {
                if (linhas.Count != 1) { erros.Add(VariasLinhas); return erros; }
                var semIva = UtilService.Arredonda(pedido.TotalComIva.Value, 2);
                if (semIva <= 0) { erros.Add("O valor da fatura tem de ser superior a 0."); return erros; }
                var linha = linhas[0];
                linha.TotalSemIva = UtilService.Arredonda(semIva / (1 + linha.TaxaIva / 100d), 2);
                linha.TotalComIva = semIva;
                return erros;
            }

            foreach (var p in pedido.Linhas)
            {
                if (p == null || !linhas.Any(l => l.Linha == p.Linha))
                {
                    erros.Add("A linha " + (p == null ? 0 : p.Linha) + " não existe."); continue;
                }
                if (UtilService.Arredonda(p.TotalSemIva, 2) <= 0)
                    erros.Add("O valor da linha " + p.Linha + " tem de ser superior a 0.");
            }
            if (erros.Count > 0) return erros;
            foreach (var p in pedido.Linhas)
            {
                var linha = linhas.First(l => l.Linha == p.Linha);
                var semIva = UtilService.Arredonda(p.TotalSemIva, 2);
                var iva = UtilService.Arredonda(semIva * linha.TaxaIva / 100d, 2);
                linha.TotalSemIva = semIva;
                linha.TotalComIva = UtilService.Arredonda(semIva + iva, 2);
            }
            return erros;
        }

        /// <summary>
        /// Os lançamentos RDFRELNEC já guardados (com número) são reutilizados:
        /// com o mesmo valor da requisição e dois de cada lado, os guardados
        /// recebem a descrição e os valores dos gerados e tomam o lugar deles.
        /// Caso contrário devolve true quando há RDFRELNEC gerados ainda sem número.
        /// </summary>
        public static bool JuntarGuardados(List<DTOLancamentoContaPOC> gerados,
            List<DTOLancamentoContaPOC> guardados, double totalComIva, double valorRequisicao)
        {
            if (gerados == null) return false;
            var rel = ContasService.GetLancamentosSemAnulacoes(guardados)
                .FindAll(x => x._CodigoTipoLancamento == RdfRelNec && x._PKLancamentoConta > 0);
            if (rel.Count == 0) return false;
            var rel6 = gerados.FindAll(x => x._CodigoTipoLancamento == RdfRelNec);
            if (UtilService.Arredonda(totalComIva, 2) == UtilService.Arredonda(valorRequisicao, 2)
                && rel.Count == 2 && rel6.Count == 2)
            {
                // Mesmo valor: os guardados ficam com a descrição e os valores dos gerados.
                for (var i = 0; i < rel.Count; i++)
                {
                    rel[i]._DescricaoLancamento = rel6[i]._DescricaoLancamento;
                    rel[i]._ValorCredito = rel6[i]._ValorCredito;
                    rel[i]._ValorDebito = rel6[i]._ValorDebito;
                }
                gerados.RemoveAll(x => x._CodigoTipoLancamento == RdfRelNec);
                gerados.InsertRange(0, rel);
                return false;
            }
            return rel6.Any(x => x._PKLancamentoConta == 0);
        }

        /// <summary>
        /// Data e descrição do RDF nos lançamentos: a descrição em todos, a data
        /// só nos ainda não guardados.
        /// </summary>
        public static void AcertarDatasEDescricoes(List<DTOLancamentoContaPOC> l, DateTime dataRDF, string descricao)
        {
            AcertarDatasEDescricoes(l, dataRDF, descricao, false);
        }

        /// <summary>
        /// Data e descrição do RDF nos lançamentos: a descrição em todos; a data
        /// nos ainda não guardados ou, com <paramref name="todos"/>, em todos.
        /// </summary>
        public static void AcertarDatasEDescricoes(List<DTOLancamentoContaPOC> l, DateTime dataRDF, string descricao, bool todos)
        {
            foreach (var x in ContasService.GetLancamentosSemAnulacoes(l))
            {
                if (todos || x._PKLancamentoConta == 0) x._DataLancamento = dataRDF;
                x._DescricaoLancamento = descricao;
            }
        }

        /// <summary>
        /// As somas antes de gravar: Débito = Crédito; o total da fatura = saldo
        /// das contas 6/3/4 do RDF; por cada lançamento do RDF o total confere
        /// (no do RDF, o saldo fora da 2 e o da 2 têm de coincidir); com a 6 no
        /// RDF tem de haver analítica (9).
        /// </summary>
        public static List<string> ValidarSomas(List<DTOLancamentoContaPOC> lancamentos, List<DTOLancamentoContaPOC> lancamentos9, double totalComIva)
        {
            var erros = new List<string>();
            var lss = ContasService.GetLancamentosSemAnulacoes(lancamentos);
            var total = UtilService.Arredonda(totalComIva, 2);
            if (UtilService.Arredonda(lss.Sum(x => x._ValorDebito), 2)
                != UtilService.Arredonda(lss.Sum(x => x._ValorCredito), 2))
            {
                erros.Add(TotalDebitoCredito);
                return erros;
            }
            var rdf = lss.FindAll(x => x._CodigoTipoLancamento == Rdf && ComecaPor(x._ContaPOC, "6", "3", "4"));
            var totalSRDF6 = rdf.Sum(x => x._ValorDebito - x._ValorCredito);
            if (total > 0 && total != UtilService.Arredonda(totalSRDF6, 2))
            {
                erros.Add(TotalFatura);
                return erros;
            }
            if (total > 0)
            {
                // Todas as linhas dos tipos de lançamento do RDF.
                var doRDF = lss.FindAll(x =>
                        x._CodigoTipoLancamento == Rdf
                        || x._CodigoTipoLancamento == RdfTransfarm
                        || x._CodigoTipoLancamento == RdfRelNec
                        || x._CodigoTipoLancamento == RdfLibertMont);
                var soma = doRDF.Select(x => x._NumeroLancamento).Distinct().ToList();
                var numTransfarm = -3;
                var lancament = lss.Find(x => x._CodigoTipoLancamento == Rdf);
                if (lancament != null) numTransfarm = lancament._NumeroLancamento;
                foreach (var lancamentoatual in soma)
                {
                    double somaSoRDFEConta2;
                    if (lancamentoatual == numTransfarm)
                    {
                        somaSoRDFEConta2 = doRDF.Where(x => x._NumeroLancamento == lancamentoatual && !ComecaPor(x._ContaPOC, "2")).Sum(x => x._ValorDebito - x._ValorCredito);
                        if (UtilService.Arredonda(doRDF.Where(x => x._NumeroLancamento == lancamentoatual && ComecaPor(x._ContaPOC, "2")).Sum(x => x._ValorCredito - x._ValorDebito), 2) != UtilService.Arredonda(somaSoRDFEConta2, 2))
                        {
                            erros.Add(TotalConta2);
                            return erros;
                        }
                    }
                    else
                    {
                        somaSoRDFEConta2 = doRDF.Where(x => x._NumeroLancamento == lancamentoatual).Sum(x => x._ValorDebito);
                    }

                    if (total != UtilService.Arredonda(somaSoRDFEConta2, 2))
                    {
                        erros.Add(TotalPorTipo);
                        return erros;
                    }
                }
            }

            var rdf6 = rdf.Exists(x => ComecaPor(x._ContaPOC, "6"));
            var rel9 = ContasService.GetLancamentosSemAnulacoes(lancamentos9).Exists(x => ComecaPor(x._ContaPOC, "9"));
            if (rdf6 && !rel9) erros.Add(SemAnalitica);
            return erros;
        }

        static bool ComecaPor(string conta, params string[] prefixos)
        {
            var c = conta ?? "";
            return prefixos.Any(p => c.StartsWith(p, StringComparison.Ordinal));
        }

        /// <summary>
        /// O aviso quando o total do RDF difere do cabimento: não bloqueia,
        /// só diz a diferença.
        /// </summary>
        public static string AvisoCabimento(double totalComIva, double cabimento)
        {
            var diferenca = UtilService.Arredonda(totalComIva - cabimento, 2);
            if (diferenca == 0) return null;
            return "O RDF difere do cabimento em "
                + ValidadorOrcamento.Euros(Math.Abs(diferenca))
                + "; a diferença de cabimento fica por encerrar no ecrã.";
        }

        public static List<int> NumerosSeguidos(int primeiro, int quantidade)
        {
            var lista = new List<int>();
            for (var i = 0; i < quantidade; i++) lista.Add(primeiro + i);
            return lista;
        }

        /// <summary>
        /// Os números previstos antes da confirmação têm de seguir o primeiro
        /// livre na gravação; se não, diz o número que o RDF passou a ter.
        /// </summary>
        public static string NumerosPassaram(IList<int> daPrevia, int primeiroLivre)
        {
            if (daPrevia == null) return null;
            for (var i = 0; i < daPrevia.Count; i++)
            {
                if (daPrevia[i] != primeiroLivre + i)
                    return "O número do RDF passou a " + primeiroLivre.ToString(CultureInfo.InvariantCulture) + ".";
            }
            return null;
        }

        /// <summary>
        /// NumerosPassaram para os registos do simplificado: os registos
        /// sem número previsto não se conferem.
        /// </summary>
        public static string NumerosDosRegistosPassaram(IList<int?> daPrevia, int primeiroLivre)
        {
            if (daPrevia == null) return null;
            for (var i = 0; i < daPrevia.Count; i++)
            {
                if (daPrevia[i].HasValue && daPrevia[i].Value > 0 && daPrevia[i].Value != primeiroLivre + i)
                    return "O número do RDF passou a " + primeiroLivre.ToString(CultureInfo.InvariantCulture) + ".";
            }
            return null;
        }

        /// <summary>
        /// Data de defeito do RDF no simplificado: hoje se for do ano
        /// civil, caso contrário 31/12 desse ano.
        /// </summary>
        public static DateTime DataPorDefeitoSimplificado(DateTime hoje, int anoCivil)
        {
            return hoje.Year == anoCivil ? hoje.Date : new DateTime(anoCivil, 12, 31);
        }

        /// <summary>No simplificado o RDF faz-se em todos ou em nenhum.</summary>
        public static string TodosOsRegistos(int total)
        {
            var t = total.ToString(CultureInfo.InvariantCulture);
            return total != 1
                ? "O compromisso simplificado tem " + t + " registos e o RDF faz-se em todos de uma vez: diga os dados de cada registo, de 1 a " + t + "."
                : "O compromisso simplificado tem 1 registo: diga os dados do registo 1.";
        }

        /// <summary>
        /// Tipo de conta no simplificado: só gastos ou ativo.
        /// </summary>
        public static string ValidarTipoContaSimplificado(string tipo)
        {
            var canonico = PreparacaoRDF.TipoConta(tipo);
            if (canonico == null) return "Diga o tipo de conta: gastos, existências ou ativo.";
            if (canonico == "existencias") return SimplificadoSoGastosOuAtivos;
            return null;
        }

        /// <summary>
        /// O mesmo teste com o prefixo do número do registo.
        /// </summary>
        public static string ValidarTipoContaRegisto(int registo, string tipo)
        {
            var erro = ValidarTipoContaSimplificado(tipo);
            return erro == null ? null : PrefixoRegisto(registo, erro);
        }

        public static string TipoContaSimplificado(string tipo, string rubrica)
        {
            if (ValidarTipoContaSimplificado(tipo) != null) return null;
            var canonico = PreparacaoRDF.TipoConta(tipo);
            return canonico != "" ? canonico : TipoContaPorDefeito(rubrica);
        }

        /// <summary>
        /// A conta do registo: só gastos (6) ou ativo (43/44).
        /// </summary>
        public static bool ContaAceiteSimplificado(string tipo, string conta)
        {
            var canonico = PreparacaoRDF.TipoConta(tipo);
            return (canonico == "gastos" || canonico == "ativo") && ContaAceite(canonico, conta);
        }

        /// <summary>Se a conta é da classe 6.</summary>
        public static bool EConta6(string conta)
        {
            return SemSeparadores(conta).StartsWith("6", StringComparison.Ordinal);
        }

        /// <summary>
        /// A convenção dos erros por registo: "Registo N: recusa".
        /// </summary>
        public static string PrefixoRegisto(int registo, string erro)
        {
            return "Registo " + registo.ToString(CultureInfo.InvariantCulture) + ": " + erro;
        }

        /// <summary>
        /// As recusas sobre os registos de um compromisso simplificado:
        /// a primeira que houver, com o número do registo quando há mais do que um.
        /// </summary>
        public static string RecusaRegistos(IList<EstadoCompromissoRDF> registos)
        {
            if (registos == null || registos.Count == 0) return SemRequisicao;
            for (var i = 0; i < registos.Count; i++)
            {
                // Sem o simplificado: é o que faz o fluxo chegar aqui.
                var e = registos[i];
                var copia = e == null ? null : new EstadoCompromissoRDF
                {
                    NumeroRDF = e.NumeroRDF, NumeroRequisicao = e.NumeroRequisicao, TemRN = e.TemRN,
                    FolhaCofre = e.FolhaCofre, Pago = e.Pago, AutorizadoPagamento = e.AutorizadoPagamento,
                    Anulado = e.Anulado, Estornado = e.Estornado, ExtraOrcamental = e.ExtraOrcamental,
                    Simplificado = false, Ase = e.Ase, Transicao = e.Transicao, TemIRS = e.TemIRS,
                    TemCentrosCusto = e.TemCentrosCusto, FF541 = e.FF541, TotalComIva = e.TotalComIva
                };
                var erro = Recusa(copia);
                if (erro != null) return registos.Count > 1 ? PrefixoRegisto(i + 1, erro) : erro;
            }
            return null;
        }

        /// <summary>O pedido de gravação do simplificado: o compromisso,
        /// o número, a data e todos os registos com tipo de conta e conta (e
        /// IdLancamentoTipo nos da conta 6).</summary>
        public static string PedidoGravacaoIncompletoSimplificado(PedidoRDF p, int totalRegistos)
        {
            if (p == null) return "Pedido de gravação incompleto: valide primeiro.";
            if (!p.IdCompromisso.HasValue || p.IdCompromisso.Value <= 0
                || !p.NumeroRDF.HasValue || p.NumeroRDF.Value <= 0)
                return "Valide o compromisso antes de gravar.";
            if (string.IsNullOrWhiteSpace(p.DataRDF)) return "Pedido de gravação incompleto: valide primeiro.";
            if (p.Registos == null || p.Registos.Count == 0) return "Pedido de gravação incompleto: valide primeiro.";
            if (totalRegistos > 0 && p.Registos.Count != totalRegistos)
                return "Pedido de gravação incompleto: valide primeiro.";
            var vistos = new HashSet<int>();
            foreach (var r in p.Registos)
            {
                if (r == null || r.Registo <= 0 || !vistos.Add(r.Registo))
                    return "Pedido de gravação incompleto: valide primeiro.";
                if (totalRegistos > 0 && r.Registo > totalRegistos)
                    return "Pedido de gravação incompleto: valide primeiro.";
                if (string.IsNullOrWhiteSpace(r.TipoConta) || string.IsNullOrWhiteSpace(r.Conta))
                    return "Pedido de gravação incompleto: valide primeiro.";
                if (EConta6(r.Conta) && !(r.IdLancamentoTipo.HasValue && r.IdLancamentoTipo.Value > 0))
                    return "Pedido de gravação incompleto: valide primeiro.";
            }
            return null;
        }

        /// <summary>A falha a meio da gravação do simplificado: diz o que
        /// ficou gravado, o registo que falhou e o que conferir no ecrã.</summary>
        public static string FalhaParcialSimplificado(IEnumerable<RegistoRDFGravado> gravados, int registoFalhado, string erro)
        {
            var lista = (gravados ?? Enumerable.Empty<RegistoRDFGravado>()).ToList();
            if (lista.Count == 0)
            {
                if (erro == "não foi possível criar a conta do fornecedor"
                    || erro == "ocorreu um erro ao gravar o RDF")
                    return "Falhou o registo " + registoFalhado + ": " + erro
                        + ". Nenhum registo ficou com RDF. Se o registo ficou alterado, confira-o no ecrã.";
                return "Falhou o registo " + registoFalhado + ": " + erro + ". O registo " + registoFalhado
                    + " ficou com o RDF incompleto; veja-o no ecrã.";
            }
            return "Com RDF: " + string.Join(", ", lista.Select(g => "registo " + g.Registo + " (RDF nº " + g.NumeroRDF + ")"))
                + ". Falhou o registo " + registoFalhado + ": " + erro
                + ". Os que ficaram com RDF mantêm-se; trate o resto no ecrã. Se o registo ficou alterado, confira-o no ecrã.";
        }

        /// <summary>O índice do registo para as contas: 0 para registo
        /// 0 ou negativo, o índice do registo dentro do intervalo; fora dele,
        /// a recusa "O compromisso só tem N registos."</summary>
        public static int? IndiceRegistoParaContas(int registo, int totalRegistos, out string erro)
        {
            erro = null;
            if (registo <= 0) return 0;
            if (registo > totalRegistos)
            {
                erro = "O compromisso só tem " + totalRegistos + (totalRegistos == 1 ? " registo." : " registos.");
                return null;
            }
            return registo - 1;
        }

        /// <summary>
        /// Descrição do movimento do registo no simplificado.
        /// </summary>
        public static string DescricaoMovimento(int numeroRDF, string fornecedor)
        {
            return "RDF Nº " + numeroRDF.ToString(CultureInfo.InvariantCulture) + " - " + fornecedor;
        }

        public static List<PedidoRegistoRDF> RegistosDoPedido(PedidoRDF p, int total, out string erro)
        {
            erro = null;
            var itens = new List<PedidoRegistoRDF>();
            if (p == null) return itens;
            if (p.Registos == null || p.Registos.Count == 0)
            {
                for (var r = 1; r <= total; r++)
                    itens.Add(new PedidoRegistoRDF { Registo = r, NumeroFatura = p.NumeroFatura, DataFatura = p.DataFatura,
                        TipoConta = p.TipoConta, Conta = p.Conta, IdLancamentoTipo = p.IdLancamentoTipo, LancamentoTipo = p.LancamentoTipo });
                return itens;
            }
            if (p.Registos.Count != total)
            {
                erro = TodosOsRegistos(total);
                return null;
            }
            for (var r = 1; r <= total; r++)
            {
                var lista = p.Registos.Where(x => x != null && x.Registo == r).ToList();
                if (lista.Count != 1) { erro = TodosOsRegistos(total); return null; }
                itens.Add(lista[0]);
            }
            return itens;
        }

        public static string PedidoGravacaoIncompleto(PedidoRDF p)
        {
            if (p == null) return "Pedido de gravação incompleto: valide primeiro.";
            if (!p.IdCompromisso.HasValue || p.IdCompromisso.Value <= 0
                || !p.NumeroRDF.HasValue || p.NumeroRDF.Value <= 0)
                return "Valide o compromisso antes de gravar.";
            if (string.IsNullOrWhiteSpace(p.DataRDF) || string.IsNullOrWhiteSpace(p.TipoConta)
                || string.IsNullOrWhiteSpace(p.Conta))
                return "Pedido de gravação incompleto: valide primeiro.";
            // Na conta 6, sem a analítica por defeito, é preciso o tipo de lançamento
            // (pelo id ou pelo código).
            if (EConta6(p.Conta) && !p.AnaliticaPorDefeito
                && (!p.IdLancamentoTipo.HasValue || p.IdLancamentoTipo.Value <= 0)
                && string.IsNullOrWhiteSpace(p.LancamentoTipo))
                return "Pedido de gravação incompleto: valide primeiro.";
            return null;
        }
    }
}
