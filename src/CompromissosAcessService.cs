/*
 * Serves the voice flow that creates a commitment from a supplier's authorised requisition lines,
 * with every public entry point first passing through Acesso. Fornecedores and RNParaRequisicao
 * only read from CatalogoCompromissos, while Validar and Gravar share Preparar, which validates
 * the request and builds the preview. Preparar also hands back, through out parameters, the
 * products, ledger entries, last commitment number and RDF pieces, so Gravar saves exactly what
 * was checked. Gravar then saves through GravacaoCompromisso, or through GravacaoRDF when an RDF
 * was requested and PrepararRDF prepared it.
 */
using ContabilidadeDAL;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.Financiamentos;
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DAL;
using InovarMais.Core.DAL.Security;
using SubSonic;
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Criar um compromisso por voz a partir das RN autorizadas de um fornecedor.
    /// </summary>
    public class CompromissosAcessService
    {
        /// <summary>
        /// Returns null when creation is allowed, otherwise the message to speak; the year, menu
        /// permission and accounting-profile checks run in that order and the first refusal wins.
        /// </summary>
        public static string Acesso(ContextoOperacao ctx)
        {
            // The year check needs no lookup, so an earlier year is refused before permissions are
            // queried.
            if (ctx.Ano < 2022)
                return "Nesta versão a voz só cria compromissos a partir de 2022.";
            string erro = PermissoesMenuVoz.Verificar(ctx, "Movimentos", "Compromissos", AcaoMenu.Criar,
                "Sem permissão para criar compromissos.", true);
            if (erro != null)
                return erro;
            if (RegrasCompromisso.PerfilContabilidadeASE(ctx.Perfis, ctx.UtilizadorInovar))
                return "Não tem permissões para criar compromisso da contabilidade";
            return null;
        }

        /// <summary>
        /// The search text goes unchanged to the catalogue; this method adds only the access check.
        /// </summary>
        public ResultadoOperacao<List<FornecedorRN>> Fornecedores(ContextoOperacao ctx, string texto)
        {
            string erro = Acesso(ctx);
            if (erro != null)
                return ResultadoOperacao<List<FornecedorRN>>.Falha(erro);
            return ResultadoOperacao<List<FornecedorRN>>.Ok(new CatalogoCompromissos(ctx).Fornecedores(texto));
        }

        /// <summary>
        /// Pagina and TotalPaginas are taken from Paginar's out values, not from the pagina
        /// argument.
        /// </summary>
        public ResultadoOperacao<PaginaRNRequisicao> RNParaRequisicao(ContextoOperacao ctx, int idFornecedor, int pagina)
        {
            string erro = Acesso(ctx);
            if (erro != null)
                return ResultadoOperacao<PaginaRNRequisicao>.Falha(erro);
            var catalogo = new CatalogoCompromissos(ctx);
            DTOFornecedor fornecedor = catalogo.Fornecedor(idFornecedor);
            if (fornecedor == null)
                return ResultadoOperacao<PaginaRNRequisicao>.Falha("Fornecedor inválido.");
            string nome = (fornecedor.Nome_Fornecedor ?? "").Trim();
            List<RNParaRequisicao> lista = catalogo.RNsParaRequisicao(idFornecedor);
            // A supplier without authorised lines is reported as a failure naming the supplier,
            // not as an empty page.
            if (lista.Count == 0)
                return ResultadoOperacao<PaginaRNRequisicao>.Falha("O fornecedor " + nome + " não tem RN autorizadas por requisitar neste ano.");
            int atual, paginas;
            // The page size 5 is written here and again in Tamanho; both must change together.
            List<RNParaRequisicao> itens = EscolhaLinhasCompromisso.Paginar(lista, pagina,
                5, out atual, out paginas);
            return ResultadoOperacao<PaginaRNRequisicao>.Ok(new PaginaRNRequisicao {
                Fornecedor = nome, Total = lista.Count, Pagina = atual, TotalPaginas = paginas,
                Tamanho = 5, Itens = itens
            });
        }

        /// <summary>O resumo, sem gravar nada: as linhas da RN (ou da relação), as defaults e as observações.</summary>
        public ResultadoOperacao<PreviaCompromissoRN> Validar(ContextoOperacao ctx, PedidoCompromissoRN pedido)
        {
            // Runs the same path as Gravar and drops the out values, so a preview that passes here
            // is rechecked in full at saving time.
            return Preparar(ctx, pedido, new CatalogoCompromissos(ctx), out _, out _, out _, out _, out _);
        }

        public ResultadoOperacao<CompromissoGravado> Gravar(ContextoOperacao ctx, PedidoCompromissoRN pedido)
        {
            // A null request skips the completeness check; Preparar then answers with the access
            // error or "Pedido vazio.".
            string erro = pedido == null ? null : RegrasCompromisso.PedidoGravacaoIncompleto(pedido);
            if (erro != null)
                return ResultadoOperacao<CompromissoGravado>.Falha(Acesso(ctx) ?? erro);

            ResultadoOperacao<PreviaCompromissoRN> previaRN = Preparar(ctx, pedido, new CatalogoCompromissos(ctx),
                out List<DTOEncargoProduto> produtos, out List<DTOLancamentoContaPOC> lancamentos,
                out int ultimoCompromisso, out PreviaRDF previaRdf, out PreparadoRDF rdf);
            if (!previaRN.Sucesso)
                return ResultadoOperacao<CompromissoGravado>.Falha(previaRN.Erros.ToArray());
            PreviaCompromissoRN previa = previaRN.Dados;
            // When ForaDaSequencia reports the number as out of sequence against the last
            // commitment, that last number is passed to the save as fixo; otherwise fixo is null.
            int? fixo = RegrasCompromisso.ForaDaSequencia(previa.NumeroCompromisso, ultimoCompromisso) ? ultimoCompromisso : null;

            // Preparar sets rdf only when the request carried an RDF and its preparation
            // succeeded, and any failure has already returned above, so null here means no RDF was
            // requested.
            if (rdf == null)
            {
                var gravacao = new GravacaoCompromisso(ctx);
                DTOEncargo encargo = gravacao.Encargo(previa);
                int id = gravacao.Gravar(encargo, produtos, lancamentos, previa.Fornecedor, fixo);
                return ResultadoOperacao<CompromissoGravado>.Ok(new CompromissoGravado
                {
                    IdCompromisso = id, NumeroCompromisso = previa.NumeroCompromisso,
                    NumeroRequisicao = previa.NumeroRequisicao, TotalComIva = previa.TotalComIva
                }, previaRN.Avisos);
            }

            // GravarNovo returns null on success or a failure message; the id it gives back
            // becomes IdCompromisso of the result.
            string falhou = new GravacaoRDF(ctx).GravarNovo(rdf.Encargo, rdf.Produtos, previaRdf,
                rdf.Lancamentos, rdf.Lancamentos9, rdf.Analitica, fixo, out int idRdf);
            var resultado = new CompromissoGravado
            {
                IdCompromisso = idRdf, NumeroCompromisso = previa.NumeroCompromisso,
                NumeroRequisicao = previa.NumeroRequisicao, NumeroRDF = previaRdf.NumeroRDF,
                TotalComIva = previa.TotalComIva, Falhou = falhou
            };
            if (falhou == null)
                return ResultadoOperacao<CompromissoGravado>.Ok(resultado, previaRN.Avisos);
            // A failed RDF save still returns the built result with Falhou filled, so the caller
            // and GuardarNaIdempotencia can see what happened.
            return new ResultadoOperacao<CompromissoGravado>
            {
                Sucesso = false, Dados = resultado, Erros = new List<string> { falhou }, Avisos = previaRN.Avisos
            };
        }

        /// <summary>Indica se o resultado da gravação deve ficar guardado para pedidos repetidos.</summary>
        public static bool GuardarNaIdempotencia(ResultadoOperacao<CompromissoGravado> r)
        {
            // No result means nothing to store for a repeated request.
            if (r == null)
                return false;
            if (r.Sucesso)
                return true;
            // Failures without Dados, such as validation errors, are not stored; a failure
            // carrying Falhou is stored, except the supplier-account message, which states that
            // nothing was saved, so a repeat may try again.
            return r.Dados != null && r.Dados.Falhou != null
                && r.Dados.Falhou != "Não foi possível criar a conta do fornecedor; o compromisso não ficou gravado.";
        }

        /// <summary>As linhas do RDF a partir das linhas do compromisso. Pura, testável.</summary>
        public static List<LinhaRDFVoz> LinhasRDF(List<LinhaCompromissoVoz> linhas)
        {
            // An empty list gives an empty result.
            var resultado = new List<LinhaRDFVoz>();
            for (int i = 0; i < linhas.Count; i++)
            {
                LinhaCompromissoVoz l = linhas[i];
                // Lines are numbered from 1, the product name is trimmed with null read as empty,
                // and the rate is turned into a percentage, e.g. TaxaIva 0.23 becomes 23.00; all
                // values are rounded to 2 decimals.
                resultado.Add(new LinhaRDFVoz
                {
                    Linha = i + 1,
                    Produto = (l.Produto ?? "").Trim(),
                    TotalSemIva = UtilService.Arredonda(l.TotalSemIva, 2),
                    TaxaIva = UtilService.Arredonda(l.TaxaIva * 100.0, 2),
                    TotalComIva = UtilService.Arredonda(l.TotalComIva, 2)
                });
            }
            return resultado;
        }

        /// <summary>Os avisos do compromisso e os do RDF, ambos na confirmação, sem repetir o do cabimento.</summary>
        public static List<string> AvisosComRDF(List<string> doCompromisso, string avisoCabimento,
            IEnumerable<string> doRDF)
        {
            // Every copy of the cabimento warning is removed from the commitment warnings; with
            // avisoCabimento null, all are kept.
            List<string> resultado = doCompromisso
                .Where(a => avisoCabimento == null || a != avisoCabimento).ToList();
            // RDF warnings are appended only when not already present, so one the commitment
            // already has is not repeated, while repeats inside doCompromisso stay; a null doRDF
            // adds nothing.
            foreach (string a in doRDF ?? new List<string>())
                if (!resultado.Contains(a))
                    resultado.Add(a);
            return resultado;
        }

        /// <summary>Valida o pedido e monta a prévia do compromisso; com RDF pedido, prepara também o RDF.</summary>
        private ResultadoOperacao<PreviaCompromissoRN> Preparar(ContextoOperacao ctx, PedidoCompromissoRN pedido,
            CatalogoCompromissos catalogo, out List<DTOEncargoProduto> produtos, out List<DTOLancamentoContaPOC> lancamentos,
            out int ultimoCompromisso, out PreviaRDF previaRdf, out PreparadoRDF rdf)
        {
            // The outs are set before any check so every early return leaves empty lists, zero and
            // nulls.
            produtos = new List<DTOEncargoProduto>();
            lancamentos = new List<DTOLancamentoContaPOC>();
            ultimoCompromisso = 0;
            previaRdf = null;
            rdf = null;
            // Access is checked here too, because Validar reaches this method without any other
            // check.
            string erro = Acesso(ctx);
            if (erro != null)
                return ResultadoOperacao<PreviaCompromissoRN>.Falha(erro);
            if (pedido == null)
                return ResultadoOperacao<PreviaCompromissoRN>.Falha("Pedido vazio.");
            if (pedido.IdFornecedor <= 0)
                return ResultadoOperacao<PreviaCompromissoRN>.Falha("Indique o fornecedor.");
            DTOFornecedor fornecedor = catalogo.Fornecedor(pedido.IdFornecedor);
            if (fornecedor == null)
                return ResultadoOperacao<PreviaCompromissoRN>.Falha("Fornecedor inválido.");
            // The NIF comes from its own catalogue lookup, separate from the supplier record
            // above.
            if (!RegrasCompromisso.NifValido(catalogo.Nif(pedido.IdFornecedor)))
                return ResultadoOperacao<PreviaCompromissoRN>.Falha("Fornecedor com NIF inválido.");
            string nome = (fornecedor.Nome_Fornecedor ?? "").Trim();

            var erros = new List<string>();
            // The lines are chosen from the supplier's authorised lines by the requested
            // relations; any selection error stops before numbers are reserved or dates read.
            List<LinhaEscolhida> linhas = EscolhaLinhasCompromisso.Escolher(catalogo.RNsParaRequisicao(pedido.IdFornecedor),
                pedido.Relacoes, erros);
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaCompromissoRN>.Falha(erros.ToArray());

            // Os números de Compromisso e de Requisição.
            DateTime dataDefPorDefeito;
            // The last commitment also supplies, through the out value, the base for the default
            // commitment date.
            ultimoCompromisso = catalogo.UltimoCompromisso(out dataDefPorDefeito);
            // The commitment number comes from the last number and the supplier's fixed number, if
            // any.
            int numero = RegrasCompromisso.NumeroCompromisso(ultimoCompromisso, catalogo.NumeroFixo(pedido.IdFornecedor));
            // The requisition is the next after the last one, e.g. 41 gives 42.
            int requisicao = catalogo.UltimoNumeroRequisicao() + 1;
            // Numbers sent by the client are compared only when positive; a difference means the
            // numbering moved since the preview, and the reply states both current numbers.
            if ((pedido.NumeroCompromisso.HasValue && pedido.NumeroCompromisso.Value > 0 &&
                    pedido.NumeroCompromisso.Value != numero) ||
                (pedido.NumeroRequisicao.HasValue && pedido.NumeroRequisicao.Value > 0 &&
                    pedido.NumeroRequisicao.Value != requisicao))
                return ResultadoOperacao<PreviaCompromissoRN>.Falha(RegrasCompromisso.NumerosMudaram(numero, requisicao));

            // Both dates are read with a default when omitted and checked against the civil year
            // of the context year; errors are collected so all are reported together.
            int anoCivil = UtilService.GetAnoCivilCorreto(ctx.Ano);
            DateTime? dataCompromisso = ValidadorOrcamento.LerData(pedido.DataCompromisso,
                catalogo.DataCompromissoPorDefeito(dataDefPorDefeito));
            erros.AddRange(RegrasCompromisso.ValidarData("do Compromisso", dataCompromisso, anoCivil));
            DateTime? dataRequisicao = ValidadorOrcamento.LerData(pedido.DataRequisicao,
                RegrasCompromisso.DataRequisicaoPorDefeito(catalogo.UltimaDataRequisicao(), anoCivil));
            erros.AddRange(RegrasCompromisso.ValidarData("da Requisição", dataRequisicao, anoCivil));
            // The requisition date is checked against the requisition numbering only when both
            // dates passed and they fall on different days.
            if (erros.Count == 0 && dataCompromisso.Value.Date != dataRequisicao.Value.Date) {
                string invalida = catalogo.DataRequisicaoInvalida(requisicao, dataRequisicao.Value);
                if (invalida != null)
                    erros.Add(invalida);
            }
            // Sem data, os lançamentos ficam na data do Compromisso; num mês bloqueado, dá erro.
            DateTime? dataLancamentos = null;
            PreparacaoRDF preparacaoRdf = null;
            int numeroRDF = 0;
            // The ledger-entry date comes from the RDF when one is requested, otherwise from the
            // commitment date when none is given, otherwise from the date given.
            if (pedido.Rdf != null)
            {
                preparacaoRdf = new PreparacaoRDF(ctx, new CatalogoRDF(ctx), catalogo);
                List<string> errosRdf = preparacaoRdf.NumeroEData(0, pedido.Rdf, out numeroRDF,
                    out DateTime dataRDF);
                erros.AddRange(errosRdf);
                if (errosRdf.Count == 0)
                    dataLancamentos = dataRDF.Date;
            }
            else if (string.IsNullOrWhiteSpace(pedido.DataLancamentos))
            {
                // A commitment date outside the civil year adds no error here and leaves
                // dataLancamentos null.
                if (dataCompromisso.HasValue && dataCompromisso.Value.Year == anoCivil)
                {
                    // A blocked month for the commitment date is an error, not a silent move to
                    // another date.
                    if (catalogo.MesesBloqueados(dataCompromisso.Value.Year).Contains(dataCompromisso.Value.Month))
                        erros.Add(RegrasCompromisso.LancamentosNoMesBloqueado(dataCompromisso.Value));
                    else
                        dataLancamentos = dataCompromisso.Value.Date;
                }
            }
            else
            {
                dataLancamentos = ValidadorOrcamento.LerData(pedido.DataLancamentos, DateTime.MinValue);
                // Blocked months are looked up only when a date could be read; otherwise null goes
                // to the validation.
                erros.AddRange(RegrasCompromisso.ValidarDataLancamentos(dataLancamentos, anoCivil,
                    dataLancamentos.HasValue ? catalogo.MesesBloqueados(dataLancamentos.Value.Year) : null));
            }
            // Number, date and RDF-date errors are returned together in one failure.
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaCompromissoRN>.Falha(erros.ToArray());

            // Os produtos: a taxa da Relação de Produto e a partilha da RN pela Quantidade.
            var linhasVoz = new List<LinhaCompromissoVoz>();
            // For each chosen line the VAT rate comes from the product relation, and the cabimento
            // number and quantity are looked up by the RN line id.
            foreach (LinhaEscolhida e in linhas)
            {
                int idTaxaIva;
                double taxaIva = catalogo.TaxaIvaDoProduto(e.Linha.IdProduto, out idTaxaIva);
                linhasVoz.Add(EscolhaLinhasCompromisso.Valores(e, idTaxaIva, taxaIva,
                    catalogo.NumeroCabimento(e.Linha.IdLinhaRN), catalogo.QuantidadeDaLinha(e.Linha.IdLinhaRN)));
            }
            // The header's folio, classification and rubric come from the first chosen line.
            LinhaRNRequisicao defaults = linhas[0].Linha;
            var pre = new PreviaCompromissoRN
            {
                IdFornecedor = pedido.IdFornecedor, Fornecedor = nome,
                NumeroCompromisso = numero,
                DataCompromisso = RegrasRN.DataVoz(dataCompromisso.Value),
                NumeroRequisicao = requisicao,
                DataRequisicao = RegrasRN.DataVoz(dataRequisicao.Value),
                DataLancamentos = RegrasRN.DataVoz(dataLancamentos.Value),
                IdFolio = defaults.IdFolio, Folio = defaults.Folio,
                IdClassificacao = defaults.IdClassificacao, Rubrica = defaults.Rubrica,
                Linhas = linhasVoz,
                Observacoes = catalogo.Observacoes(linhasVoz.Select(l => l.IdLinhaRN))
            };
            // Totalizar fills the totals that ValidarTotal and AvisoCabimento read next, so it
            // must run first.
            EscolhaLinhasCompromisso.Totalizar(pre);
            string erroTotal = RegrasCompromisso.ValidarTotal(pre.TotalComIva);
            if (erroTotal != null)
                return ResultadoOperacao<PreviaCompromissoRN>.Falha(erroTotal);

            // The warning list starts with the supplier's certificate warnings.
            var avisos = catalogo.AvisosCertidoes(pedido.IdFornecedor);
            // Another supplier with the same number is checked only when the fixed-number warning
            // applies.
            string aviso = RegrasCompromisso.AvisoNumeroFixo(numero, ultimoCompromisso);
            if (aviso != null)
            {
                avisos.Add(aviso);
                if (catalogo.MesmoNumeroOutroFornecedor(numero, pedido.IdFornecedor))
                    avisos.Add("Já existe este compromisso associado a outro Fornecedor.");
            }
            // A repeated requisition number is a warning, not an error, so saving can still go
            // ahead.
            if (catalogo.RequisicaoJaExiste(requisicao))
                avisos.Add("Já existe um compromisso com este número de Requisição.");

            // The cabimento warning is also kept apart so AvisosComRDF can leave out its copy
            // among the commitment warnings.
            string avisoCabimento = EscolhaLinhasCompromisso.AvisoCabimento(pre.TotalComIva, pre.Cabimento);
            if (avisoCabimento != null)
                avisos.Add(avisoCabimento);
            var gravacao = new GravacaoCompromisso(ctx);
            // Products are built before the branch; on the RDF path lancamentos stay empty, and
            // the RDF preparation builds its own entries.
            produtos = gravacao.Produtos(linhasVoz);
            if (preparacaoRdf != null)
                return PrepararRDF(preparacaoRdf, pedido.Rdf, pre, gravacao.Encargo(pre), produtos, numeroRDF,
                    dataLancamentos.Value, avisos, avisoCabimento, out previaRdf, out rdf);
            // Entries are dated on dataLancamentos and use the classification derived from the
            // first line and the context year.
            lancamentos = gravacao.CriarLancamentos(pre, RegrasCompromisso.ClassificacaoParaLancamentos(
                defaults.Classificacao, defaults.Alinea, defaults.SubAlinea, ctx.Ano), produtos, dataLancamentos.Value);
            // The entries are checked against the total with VAT and the header classification;
            // any error fails the whole preview.
            List<string> errosB = gravacao.ValidarLancamentos(lancamentos, pre.TotalComIva, pre.IdClassificacao,
                RegrasCompromisso.ClassificacaoDaCombo(defaults.Classificacao, defaults.Alinea, defaults.SubAlinea, ctx.Ano));
            if (errosB.Count > 0)
                return ResultadoOperacao<PreviaCompromissoRN>.Falha(errosB.ToArray());
            return ResultadoOperacao<PreviaCompromissoRN>.Ok(pre, avisos);
        }

        /// <summary>O RDF é interpretado antes da confirmação, para o resumo lhe mostrar as faltas.</summary>
        private static ResultadoOperacao<PreviaCompromissoRN> PrepararRDF(PreparacaoRDF preparacao, PedidoRDFCriacao pedido,
            PreviaCompromissoRN previa, DTOEncargo encargo, List<DTOEncargoProduto> produtos, int numeroRDF,
            DateTime dataRDF, List<string> avisos, string avisoCabimento, out PreviaRDF previaRdf, out PreparadoRDF rdf)
        {
            previaRdf = null;
            rdf = null;
            // The RDF starts with no saved entries, and the requisition value equal to the
            // commitment total, with OutroValor false.
            var compromisso = new DadosCompromissoRDF
            {
                Encargo = encargo, Fornecedor = previa.Fornecedor, Produtos = produtos,
                Guardados = new List<DTOLancamentoContaPOC>(), Linhas = LinhasRDF(previa.Linhas),
                Total = previa.TotalComIva, ValorRequisicao = previa.TotalComIva, OutroValor = false
            };
            ResultadoOperacao<PreviaRDF> interpretado = preparacao.Preparar(compromisso, pedido, false,
                numeroRDF, dataRDF, out PreparadoRDF preparado);
            // The RDF preview and its shortfalls are copied into the commitment preview whenever
            // data came back, even on failure.
            if (interpretado.Dados != null)
            {
                previa.Rdf = PreviaRDFCriacao.De(interpretado.Dados);
                previa.Faltas = interpretado.Dados.Faltas ?? new List<FaltaOrcamentoRN>();
            }
            if (!interpretado.Sucesso)
            {
                // With shortfalls, the failure still carries the preview so the summary can show
                // them; without, only the errors are returned.
                if (previa.Faltas.Count > 0)
                    return new ResultadoOperacao<PreviaCompromissoRN> {
                        Sucesso = false, Erros = interpretado.Erros, Dados = previa };
                return ResultadoOperacao<PreviaCompromissoRN>.Falha(interpretado.Erros.ToArray());
            }
            // The outs are set only on success, so Gravar saves only a fully prepared RDF.
            previaRdf = interpretado.Dados;
            rdf = preparado;
            return ResultadoOperacao<PreviaCompromissoRN>.Ok(previa, AvisosComRDF(avisos, avisoCabimento, interpretado.Avisos));
        }
    }
}
