/*
 * Checks and assembles, without saving anything, the RDF document for a commitment. The caller
 * first settles the number and date through NumeroEData, or through NumerosEDataSimplificado for
 * several commitments. Preparar then takes those already-validated values, resolves the account
 * type and account, and checks budget availability unless the request is simplified. It builds the
 * ledger entries through GravacaoRDF, adds the analytic entries when the account starts with 6,
 * and gathers warnings. Preparar returns the preview in a ResultadoOperacao and hands the built
 * entries back through its PreparadoRDF out parameter, so the caller gets both what to show and
 * what to save.
 */
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ContabilidadeDAL.Acessibilidade
{
    // Preparação (nada fica gravado): número e data do RDF, conta pedida ou a única deste tipo para a rubrica,
    // lançamentos e análise do cabimento.
    public class PreparacaoRDF
    {
        /// <summary>
        /// Returned as the failure message when TipoConta rejects the requested word on the
        /// non-simplified path.
        /// </summary>
        public const string TipoContaInvalido = "Diga o tipo de conta: gastos, existências ou ativo.";
        /// <summary>
        /// Added by Analitica when the request names no posting template and the default analytic
        /// was not asked for; Preparar then fails with it.
        /// </summary>
        public const string DigaAnalitica = "Diga o lançamento-tipo para a analítica.";

        /// <summary>
        /// Appended by Preparar whenever CriarLancamentos reports, through its out flag, that the
        /// requisition's existing entries must be annulled.
        /// </summary>
        public const string AvisoOutroValor = "Os lançamentos da requisição são anulados e refeitos com o novo valor.";

        /// <summary>
        /// Its Ano gives the civil year for the date checks and the rubric text, and it is passed
        /// on to GravacaoRDF and CatalogoRN.
        /// </summary>
        readonly ContextoOperacao _ctx;

        /// <summary>
        /// Source of RDF numbers, valid dates, rubrics, candidate accounts, budget checks and
        /// analytic data.
        /// </summary>
        readonly CatalogoRDF _catalogo;

        /// <summary>
        /// Used here only for blocked months and for the supplier certificate warnings.
        /// </summary>
        readonly CatalogoCompromissos _compromissos;

        public PreparacaoRDF(ContextoOperacao ctx, CatalogoRDF catalogo, CatalogoCompromissos compromissos)
        {
            _ctx = ctx;
            _catalogo = catalogo;
            _compromissos = compromissos;
        }

        // Número e data: o número pedido tem de ser o seguinte na sequência e não pode duplicar.
        // A data confere com o número do RDF.
        public List<string> NumeroEData(int idCompromisso, PedidoRDFCriacao pedido, out int numeroRDF, out DateTime dataRDF)
        {
            List<string> erros = new List<string>();
            // Today is assigned first so the out parameter is set even on an early return; callers
            // should rely on it only when the returned list is empty.
            dataRDF = DateTime.Today;

            // The number always comes from the catalogue; the requested one only detects that the
            // sequence moved. Example: a request for 57 while the next is 58 returns the single
            // error saying it moved to 58. A null, zero or negative request is accepted and 58 is
            // used.
            numeroRDF = _catalogo.ProximoNumeroRDF();
            if (pedido.NumeroRDF.HasValue)
            {
                if (pedido.NumeroRDF.Value > 0)
                {
                    if (pedido.NumeroRDF.Value != numeroRDF)
                    {
                        erros.Add("O número do RDF passou a " + numeroRDF.ToString(CultureInfo.InvariantCulture) + ".");
                        return erros;

                    }
                }
            }
            // The chosen number is also checked against other commitments (this commitment's id is
            // passed), and the first such error ends the method.
            if (_catalogo.NumeroRDFJaExiste(numeroRDF, idCompromisso))
            {
                erros.Add("Já existe um compromisso com este número de RDF");
                return erros;
            }

            // The default date is built from today, the civil year and the catalogue's last valid
            // date, and is given to LerData together with the requested text.
            int ano = UtilService.GetAnoCivilCorreto(_ctx.Ano);
            DateTime? data = ValidadorOrcamento.LerData(pedido.DataRDF, RegrasRDF.DataPorDefeito(DateTime.Today, ano, _catalogo.UltimaDataValida()));
            // Blocked months are only looked up when a date was read; otherwise null is passed on
            // to ValidarData.
            erros.AddRange(RegrasRDF.ValidarData(data, ano, data.HasValue ? _compromissos.MesesBloqueados(data.Value.Year) : null));

            // The catalogue's number-against-date check runs only when no earlier error was
            // collected.
            if (erros.Count == 0)
            {
                dataRDF = data.Value;
                string erroData = _catalogo.DataRDFInvalida(numeroRDF, dataRDF);
                if (erroData != null) { erros.Add(erroData); }
            }

            // The invoice date is checked in every case that reaches this point, so its error can
            // appear alongside date errors.
            string erroFatura = RegrasRDF.ValidarDataFatura(pedido.DataFatura);
            if (erroFatura != null) { erros.Add(erroFatura); }

            return erros;
        }

        // RDF dos compromissos da fatura: o primeiro número, em seguida os seguintes (tantos quantos os compromissos).
        // O pedido pode dar o primeiro número, como no RDF de um compromisso.
        public List<string> NumerosEDataSimplificado (IList<int> idsCompromissos, int? numeroPedido, IList<int?> numerosRegistos, 
            string dataPedida, out List<int> numeros, out DateTime dataRDF)
        {
            List<string> erros = new List<string>();
            // Assigned up front so the out parameter is set on every return path.
            dataRDF = DateTime.Today;

            // One number per commitment, built by NumerosSeguidos from the next number and the
            // commitment count; numeros is indexed in step with idsCompromissos below.
            int inicial = _catalogo.ProximoNumeroRDF();
            numeros = RegrasRDF.NumerosSeguidos(inicial, idsCompromissos.Count);

            // A positive requested first number that differs from the next one produces the error.
            // Otherwise the numbers carried by the records are checked by
            // NumerosDosRegistosPassaram. Any error from either check stops the method at once.
            string erroPrimeiro = numeroPedido.HasValue && numeroPedido.Value > 0 && numeroPedido.Value != inicial
                ? "O número do RDF passou a " + inicial.ToString(CultureInfo.InvariantCulture) + "." : RegrasRDF.NumerosDosRegistosPassaram(numerosRegistos, inicial);
            if (erroPrimeiro != null) {erros.Add(erroPrimeiro); return erros;}
            // Each number is checked against its own commitment's id, stopping at the first
            // duplicate.
            for (int j = 0; j < numeros.Count; j++)
            {
                if (_catalogo.NumeroRDFJaExiste(numeros[j], idsCompromissos[j]))
                {
                    erros.Add("Já existe um compromisso com este número de RDF");
                    return erros;
                }
            }

            int ano = UtilService.GetAnoCivilCorreto(_ctx.Ano);
            // The simplified default date depends only on today and the civil year, not on the
            // catalogue's last valid date.
            DateTime? data = ValidadorOrcamento.LerData(dataPedida, RegrasRDF.DataPorDefeitoSimplificado(DateTime.Today, ano));
            erros.AddRange(RegrasRDF.ValidarData(data, ano, data.HasValue ? _compromissos.MesesBloqueados(data.Value.Year) : null));

            if (erros.Count == 0)
            {
                dataRDF = data.Value;
                // Basta verificar a data com o primeiro número.
                string erroData = numeros.Count == 0
                    ? null : _catalogo.DataRDFInvalida(numeros[0], dataRDF);
                if (erroData != null) { erros.Add(erroData); }
            }

            return erros;
        }

        // Linhas do RDF a partir dos produtos do compromisso: total sem IVA, taxa e total com IVA.
        public static List<LinhaRDFVoz> LinhasDosProdutos(List<DTOEncargoProduto> produtos)
        {
            List<LinhaRDFVoz> linhas = new List<LinhaRDFVoz>();
            for (int i = 0; i < produtos.Count; i++)
            {
                DTOEncargoProduto p = produtos[i];
                // Each line rounds the pre-VAT price to two places, then computes VAT on that
                // rounded total. Valor_Iva is a fraction, shown as a percentage. Example: 10.00 at
                // 0.23 gives VAT 2.30, TaxaIva 23 and TotalComIva 12.30. Lines are numbered from
                // 1, and a null product name becomes empty.
                double total = UtilService.Arredonda(p.Preco_SemIva, 2);
                double iva = UtilService.Arredonda(total * p.Valor_Iva, 2);
                linhas.Add(new LinhaRDFVoz { Linha = i + 1, Produto = (p.Nome_Produto ?? "").Trim(), TotalSemIva = total, TaxaIva = UtilService.Arredonda(p.Valor_Iva * 100, 2), TotalComIva = UtilService.Arredonda(total + iva, 2) });
            }
            return linhas;
        }

        // Preparação completa: lançamentos, cabimento, analítica e avisos.
        // Os números já foram validados.
        public ResultadoOperacao<PreviaRDF> Preparar(DadosCompromissoRDF d, PedidoRDFCriacao pedido, bool analiticaPorDefeito,
            int numeroRDF, DateTime dataRDF, out PreparadoRDF preparado)
        {
            // preparado is created first, so it carries the commitment and products on every return;
            // its entry lists stay empty until CriarLancamentos runs.
            preparado = new PreparadoRDF { Encargo = d.Encargo, Produtos = d.Produtos };
            DTOEncargo enc = d.Encargo;
            List<string> avisos = new List<string>();
            // d.Total is the single amount used for the budget check, the entry validation and the
            // appropriation warning.
            double total = d.Total;

            // A missing rubric stops the preparation before any account type or account is
            // resolved.
            DTOClassificacaoEconomica rubrica = _catalogo.Classificacao(enc.FK_ClassificacaoEconomica);
            if (rubrica == null)
            {
                return ResultadoOperacao<PreviaRDF>.Falha("A rubrica do compromisso não existe.");
            }

            // Conta: tipo pedido (gastos, existências ou ativo) — no simplificado tem regras próprias.
            string tipo;
            // In the simplified path both validation and mapping of the requested type are done by
            // RegrasRDF, which also receives the rubric's classification.
            if (d.Simplificado)
            {
                string erroTipo = RegrasRDF.ValidarTipoContaSimplificado(pedido.TipoConta);
                if (erroTipo != null) { return ResultadoOperacao<PreviaRDF>.Falha(erroTipo); }
                tipo = RegrasRDF.TipoContaSimplificado(pedido.TipoConta, rubrica.Classificacao_Economica);
            }
            else
            {
                // TipoConta gives null for an unknown word and an empty string when no word was
                // given; empty falls back to the type derived from the rubric's classification.
                tipo = TipoConta(pedido.TipoConta);
                if (tipo == null) { return ResultadoOperacao<PreviaRDF>.Falha(TipoContaInvalido); }
                if (tipo == "") { tipo = RegrasRDF.TipoContaPorDefeito(rubrica.Classificacao_Economica); }
            }

            string rubricaCompleta = _catalogo.RubricaCompleta(enc.FK_ClassificacaoEconomica);
            ContaRDFVoz conta;
            // A requested account must pass the type rules, then be found among the catalogue's
            // accounts for this rubric and type, compared with dots and spaces removed on both
            // sides. Example: 62.1.1 and 6211 match.
            if (!String.IsNullOrWhiteSpace(pedido.Conta))
            {
                if (!(d.Simplificado ? RegrasRDF.ContaAceiteSimplificado(tipo, pedido.Conta) : RegrasRDF.ContaAceite(tipo, pedido.Conta)))
                {
                    return ResultadoOperacao<PreviaRDF>.Falha("A conta não é válida para o compromisso");
                }
                string ditaSP = SemPontos(pedido.Conta);
                conta = _catalogo.Contas(rubricaCompleta, tipo, ditaSP).FirstOrDefault(k => SemPontos(k.Conta) == ditaSP);
                if (conta == null) { return ResultadoOperacao<PreviaRDF>.Falha("A conta não é válida para o compromisso"); }
            }
            else
            {
                // Without a requested account, exactly one candidate must exist. None asks the
                // operator to name an account; several are listed, each with code and description,
                // in the error.
                List<ContaRDFVoz> contas = _catalogo.Contas(rubricaCompleta, tipo, null);
                if (contas.Count == 0) { return ResultadoOperacao<PreviaRDF>.Falha("Não há contas de " + NomeTipo(tipo) + " para esta rubrica; diga a conta."); }
                if (contas.Count > 1) { return ResultadoOperacao<PreviaRDF>.Falha("Diga a conta: " + String.Join("; ", contas.Select(k => k.Conta + " " + k.Descricao)) + "."); }
                conta = contas[0];
            }

            string rubricaOrdCp = RubricaVoz.Texto(rubrica.Classificacao_Economica, rubrica.Classif_Alinea, rubrica.Classif_SubAlinea, _ctx.Ano, "");

            // The preview is built before the budget check so the shortfall failure below can
            // still return it as data.
            PreviaRDF p = new PreviaRDF
            {
                IdCompromisso = enc.PK_Encargo,
                NumeroCompromisso = enc.Numero_Compromisso,
                Fornecedor = d.Fornecedor,
                NumeroRDF = numeroRDF,
                DataRDF = RegrasRN.DataVoz(dataRDF),
                NumeroFatura = (pedido.NumeroFatura ?? "").Trim(),
                DataFatura = String.IsNullOrWhiteSpace(pedido.DataFatura) ? "" : pedido.DataFatura.Trim(),
                TipoConta = tipo,
                Conta = conta.Conta,
                DescricaoConta = conta.Descricao,
                Folio = new D_Folio(enc.FK_Folio).TipoFolio,
                Rubrica = rubricaOrdCp,
                Linhas = d.Linhas,
                TotalComIva = total,
                ValorRequisicao = d.ValorRequisicao,
                OutroValor = d.OutroValor
            };

            // O simplificado não valida o cabimento.
            String orcamento = d.Simplificado ? "" : _catalogo.Orcamento(enc.FK_Folio, enc.FK_ClassificacaoEconomica, total);
            // A non-empty message means the budget is short. If Faltas returns no detail, the bare
            // message fails the call. Otherwise each shortfall becomes one error after CatalogoRN
            // completes its types, a closing rule is added, and the preview goes back with Sucesso
            // false.
            if (orcamento != "")
            {
                p.Faltas = _catalogo.Faltas(enc.FK_Folio, enc.FK_ClassificacaoEconomica, total);
                if (p.Faltas.Count == 0) { return ResultadoOperacao<PreviaRDF>.Falha(orcamento); }
                new CatalogoRN(_ctx).CompletarTipos(p.Faltas);
                List<string> errosOrc = p.Faltas.Select(RegrasRN.Mensagem).ToList();
                errosOrc.Add("Não pode assumir cabimentos sem que exista disponibilidade orçamental.");
                return new ResultadoOperacao<PreviaRDF> { Sucesso = false, Erros = errosOrc, Dados = p };
            }

            // CriarLancamentos builds the ledger entries and sets preparado.Anular; the supplier
            // account shown in the preview is then read back from those entries.
            GravacaoRDF gr = new GravacaoRDF(_ctx);
            preparado.Lancamentos = gr.CriarLancamentos(enc, p, RegrasCompromisso.ClassificacaoParaLancamentos(rubrica.Classificacao_Economica, rubrica.Classif_Alinea, rubrica.Classif_SubAlinea, _ctx.Ano),
                d.Guardados, out preparado.Anular, d.Simplificado);
            p.ContaFornecedor = GravacaoRDF.ContaFornecedor(preparado.Lancamentos);

            // Descrição dos lançamentos da analítica.
            string descMovimento = RegrasRDF.DescricaoMovimento(numeroRDF, d.Fornecedor);

            // Analytic entries are built only when the chosen account, without dots, starts with
            // 6. Analitica writes its errors into avisos, and any of them stops the preparation
            // before the analytic entries exist.
            if (SemPontos(conta.Conta).StartsWith("6", StringComparison.Ordinal))
            {
                p.Analitica = Analitica(_catalogo, pedido, analiticaPorDefeito, dataRDF, avisos, out preparado.Analitica);
                if (avisos.Count > 0) { return ResultadoOperacao<PreviaRDF>.Falha(avisos.ToArray()); }
                preparado.Lancamentos9 = gr.LancamentosAnalitica(preparado.Lancamentos, preparado.Analitica, descMovimento, enc.PK_Encargo);
                // The lines shown are the 6-account value from ValorConta6, split by Repartir over
                // the chosen analytic lines, each cost rounded to two places.
                p.Analitica.Linhas = AnaliticaRDF.Repartir(ValorConta6(preparado.Lancamentos), preparado.Analitica)
                    .Select(l => new LinhaContaVoz { Conta = l.CodNivel5, Valor = UtilService.Arredonda(l.Custo, 2) }).ToList();
            }

            // Validation covers the ledger and analytic entries together; when no analytic was
            // built, Lancamentos9 is still the empty list created with PreparadoRDF. Any error
            // fails the preparation.
            List<string> errosLanc = gr.ValidarLancamentos(preparado.Lancamentos, preparado.Lancamentos9, total, enc.FK_ClassificacaoEconomica, 
                RegrasCompromisso.ClassificacaoDaCombo(rubrica.Classificacao_Economica, rubrica.Classif_Alinea,rubrica.Classif_SubAlinea, _ctx.Ano),
                enc.PK_Encargo);
            if (errosLanc.Count > 0) { return ResultadoOperacao<PreviaRDF>.Falha(errosLanc.ToArray()); }

            // Avisos: estado do fornecedor e troco de cabimento.
            List<string> avisosFin = enc.FK_Fornecedor > 0 ? _compromissos.AvisosCertidoes(enc.FK_Fornecedor) : new List<string>();
            // Certificate warnings are fetched only for a positive supplier key. The appropriation
            // value is known only when every product links to a requisition value; otherwise no
            // appropriation warning is produced.
            double? cab = Cabimento(preparado.Produtos);
            string avisoCab = cab.HasValue ? RegrasRDF.AvisoCabimento(total, cab.Value) : null;
            if (avisoCab != null) { avisosFin.Add(avisoCab); }
            if (preparado.Anular) { avisosFin.Add(AvisoOutroValor); }
            p.Avisos = avisosFin;

            // On success, the same warning list is both stored in p.Avisos and passed as the
            // result's warnings for the operator to confirm.
            return ResultadoOperacao<PreviaRDF>.Ok(p, avisosFin);
        }

        // Normaliza o tipo pedido (sem acentos): vazio, gastos, existencias ou ativo; outro dá null.
        public static string TipoConta(string tipo)
        {
            // Trims and lowercases, then strips accents by decomposing to FormD and dropping
            // non-spacing marks. Example: " Existências " becomes existencias, null becomes empty,
            // and Ativos gives null.
            string t = (tipo ?? "").Trim().ToLowerInvariant()
                .Normalize(NormalizationForm.FormD).ToCharArray()
                .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).Aggregate(new System.Text.StringBuilder(), (sb, ch) => sb.Append(ch)).ToString();
            switch (t)
            {
                case "": case "gastos": case "existencias": case "ativo": return t;
                default: return null;
            }
        }

        // Escolha do lançamento-tipo (ou a analítica por defeito) e as suas linhas.
        static AnaliticaVoz Analitica(CatalogoRDF catalogo, PedidoRDFCriacao pedido, bool porDefeito, 
            DateTime dataRDF, List<string> erros, out List<LinhaAnaliticaVoz> linhas)
        {
            linhas = new List<LinhaAnaliticaVoz>();

            // An explicit choice is either a positive IdLancamentoTipo or a non-blank name; when
            // both are given, the positive id takes precedence.
            bool digaEscolha = pedido.IdLancamentoTipo.HasValue && pedido.IdLancamentoTipo.Value > 0
                || !String.IsNullOrWhiteSpace(pedido.LancamentoTipo);

            if (digaEscolha)
            {
                List<LancamentoTipoVoz> todos = catalogo.TodosLancamentosTipo();
                LancamentoTipoVoz escolhido = pedido.IdLancamentoTipo.HasValue && pedido.IdLancamentoTipo.Value>0
                    ? todos.FirstOrDefault(t => t.Id == pedido.IdLancamentoTipo.Value) : AnaliticaRDF.Escolher(todos, pedido.LancamentoTipo, erros);
                // A generic error is added only if Escolher left none, so its own message is not
                // doubled; null tells Preparar to stop.
                if (escolhido == null) { if (erros.Count == 0) { erros.Add("O lançamento-tipo não existe."); } return null; }
                // The template's lines are loaded for the RDF date with the same error list, which
                // Preparar treats as blocking.
                linhas = catalogo.LinhasDoLancamentoTipo(escolhido.Id, dataRDF, erros);
                return new AnaliticaVoz { IdLancamentoTipo = escolhido.Id, Nome = escolhido.Nome, PorDefeito = false };
            }

            if (porDefeito)
            {
                // The default analytic needs the school's code; an empty code stops it and points
                // the operator to the screen.
                string misi = catalogo.CodigoEscolaMisi();
                if (misi == "")
                {
                    erros.Add("A escola não tem o código MISI; a analítica por defeito faz-se no ecrã.");
                    return null;
                }
                linhas = AnaliticaRDF.PorDefeito(misi, catalogo.NomeEscola());
                // Every account of the default lines must exist for the RDF date; the missing
                // codes are listed and a template is asked for instead.
                List<string> inexistentes = catalogo.ContasAnaliticaInexistentes(linhas.Select(l => l.CodNivel5), dataRDF);
                if (inexistentes.Count > 0)
                {
                    erros.Add("A analítica por defeito tem contas que não existem no ano letivo: "
                        + String.Join(", ", inexistentes) + ". Diga um lançamento-tipo.");
                    return null;
                }
                return new AnaliticaVoz { IdLancamentoTipo = 0, Nome = "Por defeito", PorDefeito = true };
            }

            // Reached when there is neither an explicit choice nor the default flag.
            erros.Add(DigaAnalitica);
            return null;
        }

        /// <summary>Valor a carregar na analítica: o débito da 6 do ORDCP, já sem as anulações.</summary>
        internal static double ValorConta6(List<DTOLancamentoContaPOC> l)
        {
            // Entries left after removing annulments are filtered to accounts starting with 6. A
            // debit counts as positive, and an entry with only a credit counts as negative.
            // Example: a debit of 100 and a credit-only 20 give 80.
            return UtilService.Arredonda(ContasService.GetLancamentosSemAnulacoes(l)
                .FindAll(k => (k._ContaPOC ?? "").StartsWith("6", StringComparison.Ordinal))
                .Sum(k => k._ValorDebito == 0 && k._ValorCredito > 0 ? -k._ValorCredito : k._ValorDebito), 2);
        }

        /// <summary>Cabimento da requisição, proporcional às quantidades requisitadas.</summary>
        static double? Cabimento(List<DTOEncargoProduto> produtos)
        {
            // Null when any product lacks a positive requisition-value key, so no appropriation
            // warning is made; an empty product list sums to zero.
            if (produtos.Any(k => k.FK_RelacaoNecessidadesValor <= 0)) { return null; }
            double soma = 0;
            foreach (DTOEncargoProduto p in produtos)
            {
                // Each product adds the proportional share worked out from the requisition line's
                // total with VAT, that line's quantity and the quantity requisitioned here.
                M_RelacaoNecessidadesValores rnv = new M_RelacaoNecessidadesValores(p.FK_RelacaoNecessidadesValor);
                soma += EscolhaLinhasCompromisso.CabimentoProporcional(rnv.ValorTotalComIva, rnv.Quantidade, p.Quantidade_Requisitada);
            }
            return UtilService.Arredonda(soma, 2);
        }

        /// <summary>
        /// Display word for an account type; any other value, empty included, reads as gastos,
        /// matching the default type.
        /// </summary>
        public static string NomeTipo(string tipo)
        {
            switch (tipo)
            {
                case "existencias": return "existências";
                case "ativo": return "ativo";
                default: return "gastos";
            }
        }

        /// <summary>
        /// Removes every dot and space so account codes compare in one form; null becomes empty.
        /// </summary>
        public static string SemPontos(string conta)
        {
            return (conta ?? "").Replace(".", "").Replace(" ", "").Trim();
        }
    }

    // Prévia do compromisso simplificado.
    public class PreviaCompromissoSimplificado
    {
        public int IdFornecedor { get; set; }
        public string Fornecedor { get; set; }
        public int NumeroCompromisso { get; set; }
        public string DataCompromisso { get; set; }
        public int NumeroRequisicao { get; set; }
        public string DataRequisicao { get; set; }
        public string DataLancamentos { get; set; }
        public int NumeroCabimentoFixo { get; set; }
        public double Total { get; set; }
        public List<RegistoSimplificadoVoz> Registos { get; set; } = new List<RegistoSimplificadoVoz>();
        public List<FaltaOrcamentoRN> Faltas { get; set; } = new List<FaltaOrcamentoRN>();
    }

    /// <summary>
    /// Commitment preview whose RDF part is held in Rdf in the reduced PreviaRDFCriacao form.
    /// </summary>
    public class PreviaCompromissoRN
    {
        public int IdFornecedor { get; set; }
        public string Fornecedor { get; set; }
        public int NumeroCompromisso { get; set; }
        public string DataCompromisso { get; set; }
        public int NumeroRequisicao { get; set; }
        public string DataRequisicao { get; set; }
        public string DataLancamentos { get; set; }
        public int IdFolio { get; set; }
        public int Folio { get; set; }
        public int IdClassificacao { get; set; }

        // Rubrica ORDCP: classificação, alínea e subalínea.
        public string Rubrica { get; set; }
        public double TotalSemIva { get; set; }
        public double TotalIva { get; set; }
        public double TotalComIva { get; set; }
        public double Cabimento { get; set; }
        public PreviaRDFCriacao Rdf { get; set; }
        public string Observacoes { get; set; }
        public List<LinhaCompromissoVoz> Linhas { get; set; } = new List<LinhaCompromissoVoz>();
        public List<FaltaOrcamentoRN> Faltas { get; set; } = new List<FaltaOrcamentoRN>();
    }
    /// <summary>
    /// Preview returned by Preparar; on a budget shortfall it comes back with Faltas filled and no
    /// entries built.
    /// </summary>
    public class PreviaRDF
    {
        public int IdCompromisso { get; set; }
        public int NumeroCompromisso { get; set; }
        public string Fornecedor { get; set; }

        public int NumeroRDF { get; set; }
        public string DataRDF { get; set; }
        public string NumeroFatura { get; set; }
        public string DataFatura { get; set; }
        public string TipoConta { get; set; }

        // Conta POC do RDF e conta do fornecedor.
        public string Conta { get; set; }
        public string DescricaoConta { get; set; }
        public string ContaFornecedor { get; set; }
        public int Folio { get; set; }
        public string Rubrica { get; set; }

        public List<ContabilidadeDAL.Acessibilidade.LinhaRDFVoz> Linhas { get; set; } = new List<ContabilidadeDAL.Acessibilidade.LinhaRDFVoz>();

        public double TotalComIva { get; set; }

        // Valor da requisição; se difere do compromisso, há um aviso.
        public double ValorRequisicao { get; set; }
        public bool OutroValor { get; set; }
        public AnaliticaVoz Analitica { get; set; }

        // Faltas de disponibilidade orçamental.
        public List<FaltaOrcamentoRN> Faltas { get; set; } = new List<FaltaOrcamentoRN>();

        public List<ContabilidadeDAL.Acessibilidade.RegistoRDFVoz> Registos { get; set; } = new List<ContabilidadeDAL.Acessibilidade.RegistoRDFVoz>();

        // Avisos não bloqueantes: estado do fornecedor (certidões) e troco de cabimento.
        public List<string> Avisos { get; set; } = new List<string>();
    }

    public class PreviaRDFCriacao
    {
        public int NumeroRDF { get; set; }
        public string DataRDF { get; set; }
        public string NumeroFatura { get; set; }
        public string DataFatura { get; set; }
        public string TipoConta { get; set; }
        public string Conta { get; set; }
        public string DescricaoConta { get; set; }
        public string ContaFornecedor { get; set; }
        public AnaliticaVoz Analitica { get; set; }

        /// <summary>
        /// Copies only the RDF fields, leaving out lines, totals, shortfalls and warnings; a null
        /// preview gives null.
        /// </summary>
        public static PreviaRDFCriacao De(PreviaRDF p)
        {
            if (p == null) { return null; }
            return new PreviaRDFCriacao
            { NumeroRDF = p.NumeroRDF, DataRDF = p.DataRDF, NumeroFatura = p.NumeroFatura, DataFatura = p.DataFatura,
                TipoConta = p.TipoConta, Conta = p.Conta, DescricaoConta = p.DescricaoConta, ContaFornecedor = p.ContaFornecedor, Analitica = p.Analitica
            };
        }
    }

    // Resultado da preparação: compromisso, produtos, lançamentos do ORDCP e da analítica (contas 9).
    public class PreparadoRDF
    {
        /// <summary>
        /// Set by Preparar from the commitment data it was given, together with Produtos.
        /// </summary>
        public DTOEncargo Encargo;

        // Os lançamentos existentes da requisição são anulados.
        public bool Anular;

        public List<DTOEncargoProduto> Produtos = new List<DTOEncargoProduto>();
        /// <summary>
        /// Lancamentos holds the ledger entries built by CriarLancamentos; Lancamentos9 holds the
        /// analytic entries and stays empty when the account does not start with 6.
        /// </summary>
        public List<DTOLancamentoContaPOC> Lancamentos = new List<DTOLancamentoContaPOC>();
        public List<DTOLancamentoContaPOC> Lancamentos9 = new List<DTOLancamentoContaPOC>();
        /// <summary>
        /// Lines of the chosen template or of the default analytic, filled by Analitica.
        /// </summary>
        public List<LinhaAnaliticaVoz> Analitica = new List<LinhaAnaliticaVoz>();
    }
}
