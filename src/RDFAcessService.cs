/*
 * Registers expense documents (RDF) from purchase commitments for voice requests: it lists entry
 * templates, details one template with its analytic lines, offers accounts for a commitment, and
 * validates or saves a request. The instance entry points check access through
 * CompromissosAcessService.Acesso first and return its message as the failure when it is not null.
 * Validar and Gravar share Preparar, which loads the commitment through CatalogoRDF. A simplified
 * commitment branches to PrepararSimplificado, which builds one prepared set and preview per
 * record; any other commitment gets one PreparadoRDF from PreparacaoRDF.Preparar. Gravar reruns
 * that preparation with saving on, then passes the prepared entries to GravacaoRDF, either in one
 * call or once per record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    public class RDFAcessService
    {
        /// <summary>
        /// Fixed spoken messages; TipoContaInvalido, CompromissoMudou and DataInvalida are returned
        /// as failures by the methods below.
        /// </summary>
        public const string TipoContaInvalido =
            "Diga o tipo de conta: gastos, existências ou ativo.";

        public const string CompromissoMudou =
            "O compromisso mudou desde a validação; valide de novo.";

        public const string DigaAnalitica = "Diga o lançamento-tipo para a analítica.";

        public const string AvisoOutroValor =
            "Os lançamentos da requisição são anulados e refeitos com o novo valor.";

        public const string DataInvalida =
            "Data inválida. Diga a data como dia, mês e ano.";

        /// <summary>
        /// Pages through entry templates that match the spoken text; an access failure returns
        /// before any catalog is built.
        /// </summary>
        public ResultadoOperacao<PaginaLancamentosTipo> LancamentosTipo(ContextoOperacao ctx, string texto, int pagina)
        {
            var a = CompromissosAcessService.Acesso(ctx);
            if (a != null) return ResultadoOperacao<PaginaLancamentosTipo>.Falha(a);

            return ResultadoOperacao<PaginaLancamentosTipo>.Ok(
                new CatalogoRDF(ctx).LancamentosTipo(texto, pagina));
        }

        /// <summary>
        /// Resolves a template either by id or by spoken text, then reads its lines as they apply
        /// on the RDF date. A positive id takes precedence, so the text is used only when id is
        /// zero or negative.
        /// </summary>
        public ResultadoOperacao<LancamentoTipoDetalhe> DetalheLancamentoTipo(
            ContextoOperacao ctx, int id, string texto, string dataRDF)
        {
            var a = CompromissosAcessService.Acesso(ctx);
            if (a != null) return ResultadoOperacao<LancamentoTipoDetalhe>.Falha(a);

            // The date is read against today's date, and null means it could not be read. This
            // check runs before the id or text check, so a bad date fails even when the id is
            // valid.
            var dr = ValidadorOrcamento.LerData(dataRDF, DateTime.Today);
            if (dr == null)
                return ResultadoOperacao<LancamentoTipoDetalhe>.Falha(DataInvalida);
            if (id <= 0 && string.IsNullOrWhiteSpace(texto))
                return ResultadoOperacao<LancamentoTipoDetalhe>.Falha("Diga o lançamento-tipo.");

            var catalogo = new CatalogoRDF(ctx);
            var erros = new List<string>();
            LancamentoTipoVoz lt = null;
            if (id <= 0)
            {
                // Escolher picks among all templates and fills erros when it cannot choose, so
                // that list becomes the failure.
                lt = AnaliticaRDF.Escolher(catalogo.TodosLancamentosTipo(), texto, erros);
                if (lt == null)
                    return ResultadoOperacao<LancamentoTipoDetalhe>.Falha(erros.ToArray());
            }
            // lt is set only when id is not positive, so this expression never reads lt while it
            // is null.
            var idLancamentoTipo = id > 0 ? id : lt.Id;

            var avisos = new List<string>();
            string descricaoPlano, anoPlanoContas;
            // LinhasComIgnoradas reports problems through erros and avisos. Only erros stops the
            // call; avisos are passed into Montar as part of the detail.
            var linhas = catalogo.LinhasComIgnoradas(
                idLancamentoTipo, dr.Value, erros, avisos,
                out descricaoPlano, out anoPlanoContas);
            if (erros.Count > 0)
                return ResultadoOperacao<LancamentoTipoDetalhe>.Falha(erros.ToArray());

            return ResultadoOperacao<LancamentoTipoDetalhe>.Ok(
                RegrasDetalheLancamentoTipo.Montar(
                    idLancamentoTipo, descricaoPlano, anoPlanoContas, dr.Value, linhas, avisos));
        }

        /// <summary>
        /// Returns accounts of the requested type for the commitment's economic classification. For
        /// a simplified commitment it uses the classification of the record selected by registo
        /// instead.
        /// </summary>
        public ResultadoOperacao<List<ContaRDFVoz>> Contas(ContextoOperacao ctx, int numeroCompromisso, string tipo, string texto, int registo = 0)
        {
            var a = CompromissosAcessService.Acesso(ctx);
            if (a != null) return ResultadoOperacao<List<ContaRDFVoz>>.Falha(a);

            if (numeroCompromisso <= 0)
                return ResultadoOperacao<List<ContaRDFVoz>>.Falha("Diga o número do compromisso.");
            // A null type means the spoken type was not recognised. An empty type means none was
            // given and is resolved from the classification further down.
            var tipoConta = TipoConta(tipo);
            if (tipoConta == null)
                return ResultadoOperacao<List<ContaRDFVoz>>.Falha(TipoContaInvalido);

            var catalogo = new CatalogoRDF(ctx);
            var erros = new List<string>();
            // No supplier is passed here, unlike Preparar, so the commitment is found by number
            // alone.
            var e = catalogo.Compromisso(numeroCompromisso, erros, null);
            if (e == null)
                return ResultadoOperacao<List<ContaRDFVoz>>.Falha(erros.ToArray());
            var idClassificacao = e.FK_ClassificacaoEconomica;
            // A simplified commitment refuses the inventory type. IndiceRegistoParaContas turns
            // the spoken record number into an index, or returns null with a message.
            if (!string.IsNullOrWhiteSpace(e._KeyEncargoSimplificado))
            {
                if (tipoConta == "existencias") return ResultadoOperacao<List<ContaRDFVoz>>.Falha(
                    "No compromisso simplificado o RDF só aceita gastos ou ativos fixos.");
                var registos = catalogo.RegistosSimplificado(e);
                string msgRegisto;
                var iRegisto = RegrasRDF.IndiceRegistoParaContas(registo, registos.Count, out msgRegisto);
                if (iRegisto == null) return ResultadoOperacao<List<ContaRDFVoz>>.Falha(msgRegisto);
                // With no records, the commitment's own classification is kept.
                if (registos.Count > 0) idClassificacao = registos[iRegisto.Value].FK_ClassificacaoEconomica;
            }
            var classificacao = catalogo.Classificacao(idClassificacao);
            // With no type given, the default comes from the classification's economic code text,
            // or from an empty string when no classification is found.
            if (tipoConta == "")
                tipoConta = RegrasRDF.TipoContaPorDefeito(
                    classificacao == null ? "" : classificacao.Classificacao_Economica);
            return ResultadoOperacao<List<ContaRDFVoz>>.Ok(
                catalogo.Contas(catalogo.RubricaCompleta(idClassificacao), tipoConta, texto));
        }

        // ------------------------------------------------------------------
        // Validar e gravar
        // ------------------------------------------------------------------

        public ResultadoOperacao<PreviaRDF> Validar(ContextoOperacao ctx, PedidoRDF pedido)
        {
            // Validation is the same preparation with saving off. The out values are discarded, so
            // only the preview, errors and warnings reach the caller.
            PreparadoRDF preparado; List<PreparadoRDF> preparados; List<PreviaRDF> previas;
            return Preparar(ctx, pedido, false, out preparado, out preparados, out previas);
        }

        public ResultadoOperacao<RDFGravado> Gravar(ContextoOperacao ctx, PedidoRDF pedido)
        {
            // A null request skips this check, and Preparar then fails with "Pedido vazio.". A
            // request with records is checked with the simplified rule and a record count of 0,
            // because the real count is unknown here; Preparar checks it again once the records
            // are loaded.
            var inv = pedido == null ? null : TemRegistos(pedido)
                ? RegrasRDF.PedidoGravacaoIncompletoSimplificado(pedido, 0)
                : RegrasRDF.PedidoGravacaoIncompleto(pedido);
            // An access failure message takes precedence over the incompleteness message.
            if (inv != null) return ResultadoOperacao<RDFGravado>.Falha(CompromissosAcessService.Acesso(ctx) ?? inv);

            PreparadoRDF preparado; List<PreparadoRDF> preparados; List<PreviaRDF> previas;
            var v = Preparar(ctx, pedido, true, out preparado, out preparados, out previas);
            if (!v.Sucesso) return ResultadoOperacao<RDFGravado>.Falha(v.Erros.ToArray());
            var prev = v.Dados;
            // Only the simplified path fills Registos on the preview, with one entry per prepared
            // record, so a non-empty list sends saving record by record.
            if (prev.Registos.Count > 0)
                return GravarSimplificado(ctx, prev, preparados, previas, v.Avisos);

            var resultado = new RDFGravado
            {
                IdCompromisso = prev.IdCompromisso, NumeroCompromisso = prev.NumeroCompromisso,
                NumeroRDF = prev.NumeroRDF, DataRDF = prev.DataRDF, TotalComIva = prev.TotalComIva,
            };
            // preparado is the single prepared set from the regular path. The save returns a
            // failure message, or null when it succeeded.
            resultado.Falhou = new GravacaoRDF(ctx).Gravar(preparado.Encargo, preparado.Produtos, prev, preparado.Lancamentos, preparado.Lancamentos9, preparado.Analitica, preparado.Anular);
            // On failure the result still carries Dados, so callers can read Falhou and
            // GuardarNaIdempotencia can decide whether to store it.
            return resultado.Falhou == null
                ? ResultadoOperacao<RDFGravado>.Ok(resultado, v.Avisos)
                : new ResultadoOperacao<RDFGravado> { Sucesso = false, Dados = resultado, Erros = new List<string> { resultado.Falhou }, Avisos = v.Avisos };
        }

        /// <summary>
        /// O RDF por voz não é repetido numa nova tentativa quando houve um resultado final. Só a falha
        /// em que não foi possível criar a conta do fornecedor, sem o RDF gravado, permite repetir.
        /// </summary>
        public static bool GuardarNaIdempotencia(ResultadoOperacao<RDFGravado> r)
        {
            // Success gives true, and so does a save failure with any Falhou text except the exact
            // supplier-account message, which gives false so it can be retried. A validation
            // failure has no Dados and also gives false. The text must match the one built in
            // GravarSimplificado character for character.
            return r != null &&
                (r.Sucesso ||
                (r.Dados != null && r.Dados.Falhou != null &&
                r.Dados.Falhou != "Não foi possível criar a conta do fornecedor; o RDF não ficou gravado."));
        }

        /// <summary>
        /// Contas treats null from this call as an unrecognised type and an empty string as no type
        /// given.
        /// </summary>
        public static string TipoConta(string tipo)
        {
            return PreparacaoRDF.TipoConta(tipo);
        }

        private static bool TemRegistos(PedidoRDF pedido)
        {
            return pedido.Registos != null && pedido.Registos.Count > 0;
        }

        /// <summary>
        /// The out values are set to empty objects before any early return, so callers never
        /// receive null. On the simplified path preparado stays empty and the results go into
        /// preparados and previas.
        /// </summary>
        private ResultadoOperacao<PreviaRDF> Preparar(
            ContextoOperacao ctx, PedidoRDF pedido, bool gravar,
            out PreparadoRDF preparado, out List<PreparadoRDF> preparados, out List<PreviaRDF> previas)
        {
            preparado = new PreparadoRDF();
            preparados = new List<PreparadoRDF>();
            previas = new List<PreviaRDF>();
            var a = CompromissosAcessService.Acesso(ctx);
            if (a != null) return ResultadoOperacao<PreviaRDF>.Falha(a);
            if (pedido == null)
                return ResultadoOperacao<PreviaRDF>.Falha("Pedido vazio.");

            var erros = new List<string>();
            // Each record's account type is checked before the commitment is loaded, and null
            // records are skipped.
            if (TemRegistos(pedido))
                foreach (var r in pedido.Registos.Where(k => k != null))
                {
                    var ea = RegrasRDF.ValidarTipoContaRegisto(r.Registo, r.TipoConta);
                    if (ea != null) erros.Add(ea);
                }
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaRDF>.Falha(erros.ToArray());

            var catalogo = new CatalogoRDF(ctx);
            var e = catalogo.Compromisso(pedido.NumeroCompromisso, erros, pedido.Fornecedor);
            if (e == null)
                return ResultadoOperacao<PreviaRDF>.Falha(erros.ToArray());
            // A simplified commitment returns here, before the regular checks on commitment id,
            // state and value.
            if (!string.IsNullOrWhiteSpace(e._KeyEncargoSimplificado))
                return PrepararSimplificado(ctx, pedido, gravar, catalogo, e, preparados, previas);
            // A request that brings records for a regular commitment is checked with the regular
            // rule when saving. Gravar had already applied the simplified rule to it.
            if (gravar && TemRegistos(pedido))
            {
                var incompleto = RegrasRDF.PedidoGravacaoIncompleto(pedido);
                if (incompleto != null) return ResultadoOperacao<PreviaRDF>.Falha(incompleto);
            }

            // When the caller sends the commitment id it validated earlier and that id differs
            // from the loaded one, the request is stale. A null or zero id skips the check.
            if (pedido.IdCompromisso != null && pedido.IdCompromisso.Value > 0 &&
                pedido.IdCompromisso.Value != e.PK_Encargo)
                return ResultadoOperacao<PreviaRDF>.Falha(CompromissoMudou);

            // Recusa turns the commitment state into a refusal message, or null when an RDF is
            // allowed.
            var estado = RegrasRDF.Recusa(catalogo.Estado(e));
            if (estado != null)
                return ResultadoOperacao<PreviaRDF>.Falha(estado);

            var cat = new CatalogoCompromissos(ctx);
            // The tax number comes from whichever supplier, student or staff key the commitment
            // holds. Null becomes an empty string, which NifValido then judges.
            var nif = new ContabilidadeDAL.DAL.FornecedorService()
                .GetNifFornecedorDoCompromisso(e.FK_Fornecedor, e.FK_AlunoFornecedor, e.FK_PessoalFornecedor) ?? "";
            if (!RegrasCompromisso.NifValido(nif))
                return ResultadoOperacao<PreviaRDF>.Falha("Fornecedor com NIF inválido.");
            var fornecedor = (e.Nome_Fornecedor ?? "").Trim();

            var prep = new PreparacaoRDF(ctx, catalogo, cat);
            var dados = new PedidoRDFCriacao
            {
                NumeroRDF = pedido.NumeroRDF, DataRDF = pedido.DataRDF, NumeroFatura = pedido.NumeroFatura,
                DataFatura = pedido.DataFatura, TipoConta = pedido.TipoConta, Conta = pedido.Conta,
                IdLancamentoTipo = pedido.IdLancamentoTipo, LancamentoTipo = pedido.LancamentoTipo,
            };
            erros.AddRange(prep.NumeroEData(e.PK_Encargo, dados, out var numeroRDF, out var dataRDFData));
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaRDF>.Falha(erros.ToArray());

            var produtos = catalogo.Produtos(e.PK_Encargo);
            var linhas = PreparacaoRDF.LinhasDosProdutos(produtos);
            if (linhas.Count == 0)
                return ResultadoOperacao<PreviaRDF>.Falha("O compromisso não tem produtos.");

            // && binds tighter than ||, so this is true when the caller gave lines or gave a
            // total. Example: no lines but TotalComIva 50 gives true.
            var outroValor = pedido.Linhas != null && pedido.Linhas.Count > 0 || pedido.TotalComIva != null;
            erros.AddRange(RegrasRDF.AplicarOutroValor(linhas, pedido));
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaRDF>.Falha(erros.ToArray());

            // Without another value, the total is the commitment's value rounded to 2 decimals.
            // With one, it is the rounded sum of the lines; for example, lines of 12.30 and 7.70
            // give 20.00.
            var valorRequisicao = ContabilidadeDAL.DAL.UtilService.Arredonda(e.Valor_TotalComIva, 2);
            var total = outroValor
                ? ContabilidadeDAL.DAL.UtilService.Arredonda(linhas.Sum(l => l.TotalComIva), 2)
                : valorRequisicao;
            // ValidarTotal returns a message for a total it rejects, or null.
            var totalErro = RegrasCompromisso.ValidarTotal(total);
            if (totalErro != null)
                return ResultadoOperacao<PreviaRDF>.Falha(totalErro);

            var d = new DadosCompromissoRDF
            {
                Encargo = e, Fornecedor = fornecedor, Produtos = produtos,
                Guardados = catalogo.LancamentosGuardados(e.PK_Encargo), Linhas = linhas,
                Total = total, ValorRequisicao = valorRequisicao, OutroValor = outroValor,
            };
            // The request's own default-analytics flag is used here, whereas the simplified path
            // always passes false.
            return prep.Preparar(d, dados, pedido.AnaliticaPorDefeito, numeroRDF, dataRDFData, out preparado);
        }

        private ResultadoOperacao<PreviaRDF> PrepararSimplificado(
            ContextoOperacao ctx,
            PedidoRDF pedido, bool gravar, CatalogoRDF catalogo,
            ContabilidadeDAL.DALDTOs.DTOEncargo e, List<PreparadoRDF> preparados, List<PreviaRDF> previas)
        {
            // The simplified voice flow needs a school with ASE. Without records it also fails, so
            // the screen is left for those cases.
            if (!ctx.TemAse)
                return ResultadoOperacao<PreviaRDF>.Falha(
                    "O RDF no compromisso simplificado só se faz por voz nas escolas com o Inovar ASE; faça-o no ecrã.");
            var registos = catalogo.RegistosSimplificado(e);
            if (registos.Count == 0)
                return ResultadoOperacao<PreviaRDF>.Falha(
                    "O compromisso não tem requisição; o RDF sem requisição faz-se no ecrã.");
            // The stale check compares against the first record's key, not against the commitment
            // that was looked up.
            if (pedido.IdCompromisso != null && pedido.IdCompromisso.Value > 0 &&
                pedido.IdCompromisso.Value != registos[0].PK_Encargo)
                return ResultadoOperacao<PreviaRDF>.Falha(CompromissoMudou);
            var estado = RegrasRDF.RecusaRegistos(registos.Select(g => catalogo.Estado(g)).ToList());
            if (estado != null) return ResultadoOperacao<PreviaRDF>.Falha(estado);
            if (gravar)
            {
                // On save, completeness is checked against the real record count.
                var incompleto = RegrasRDF.PedidoGravacaoIncompletoSimplificado(pedido, registos.Count);
                if (incompleto != null) return ResultadoOperacao<PreviaRDF>.Falha(incompleto);
            }
            // A record's value cannot be overridden, so spoken lines or a spoken total are
            // refused.
            if (pedido.Linhas != null && pedido.Linhas.Count > 0 || pedido.TotalComIva != null)
                return ResultadoOperacao<PreviaRDF>.Falha(
                    "No compromisso simplificado o valor de cada RDF é o do registo; não se diz outro valor.");

            string msgRegistos;
            // RegistosDoPedido returns the per-record requests. The loop below reads ps[i] next to
            // registos[i], so ps must follow the same order and cover every record.
            var ps = RegrasRDF.RegistosDoPedido(pedido, registos.Count, out msgRegistos);
            if (ps == null) return ResultadoOperacao<PreviaRDF>.Falha(msgRegistos);
            // The supplier's tax number and name come from the first record and are shared by all
            // of them.
            var primeiro = registos[0];
            var nif = new ContabilidadeDAL.DAL.FornecedorService().GetNifFornecedorDoCompromisso(
                primeiro.FK_Fornecedor, primeiro.FK_AlunoFornecedor, primeiro.FK_PessoalFornecedor) ?? "";
            if (!RegrasCompromisso.NifValido(nif))
                return ResultadoOperacao<PreviaRDF>.Falha("Fornecedor com NIF inválido.");
            var fornecedor = (primeiro.Nome_Fornecedor ?? "").Trim();

            var cat = new CatalogoCompromissos(ctx);
            var prep = new PreparacaoRDF(ctx, catalogo, cat);
            // iniciais holds the RDF number for each record by index, together with one RDF date
            // for all of them.
            var erros = new List<string>(prep.NumerosEDataSimplificado(
                registos.Select(g => g.PK_Encargo).ToList(), pedido.NumeroRDF,
                ps.Select(r => r.NumeroRDF).ToList(), pedido.DataRDF, out var iniciais, out var dataRDFData));
            foreach (var p in ps)
            {
                var ef = RegrasRDF.ValidarDataFatura(p.DataFatura);
                if (ef != null) erros.Add(RegrasRDF.PrefixoRegisto(p.Registo, ef));
            }
            // Number, date and invoice-date errors from every record are gathered first, so a
            // single reply lists them all.
            if (erros.Count > 0) return ResultadoOperacao<PreviaRDF>.Falha(erros.ToArray());

            var avisos = new List<string>();
            var registosAviso = new List<RegistoRDFVoz>();
            // Each record is prepared as its own commitment, with its rounded value as the total
            // and no other value. A failing record adds prefixed errors and the loop goes on, so
            // every record reports.
            for (var i = 0; i < registos.Count; i++)
            {
                var g = registos[i];
                var p = ps[i];
                var produtos = catalogo.Produtos(g.PK_Encargo);
                if (produtos.Count == 0)
                {
                    erros.Add(RegrasRDF.PrefixoRegisto(p.Registo, "O compromisso não tem produtos."));
                    continue;
                }
                var dp = new DadosCompromissoRDF
                {
                    Encargo = g, Fornecedor = fornecedor, Produtos = produtos,
                    Guardados = catalogo.LancamentosGuardados(g.PK_Encargo),
                    Linhas = PreparacaoRDF.LinhasDosProdutos(produtos),
                    Total = ContabilidadeDAL.DAL.UtilService.Arredonda(g.Valor_TotalComIva, 2),
                    ValorRequisicao = ContabilidadeDAL.DAL.UtilService.Arredonda(g.Valor_TotalComIva, 2),
                    OutroValor = false, Simplificado = true,
                };
                var dados = new PedidoRDFCriacao
                {
                    NumeroRDF = iniciais[i], DataRDF = pedido.DataRDF, NumeroFatura = p.NumeroFatura,
                    DataFatura = p.DataFatura, TipoConta = p.TipoConta, Conta = p.Conta,
                    IdLancamentoTipo = p.IdLancamentoTipo, LancamentoTipo = p.LancamentoTipo,
                };
                PreparadoRDF preparado;
                // Default analytics is off for every record here.
                var r = prep.Preparar(dp, dados, false, iniciais[i], dataRDFData, out preparado);
                if (!r.Sucesso)
                    erros.AddRange(r.Erros.Select(m => RegrasRDF.PrefixoRegisto(p.Registo, m)));
                else
                {
                    var pr = r.Dados;
                    // preparados and previas grow only on success, in record order. Any error fails
                    // the whole call at the check after the loop, so a successful result always has
                    // preparados, previas and Registos aligned by index.
                    preparados.Add(preparado);
                    previas.Add(pr);
                    // Warnings are prefixed with the record and added only when that exact text is
                    // not already in the list.
                    foreach (var aviso in r.Avisos.Select(a => RegrasRDF.PrefixoRegisto(p.Registo, a)).Where(a => !avisos.Contains(a)))
                        avisos.Add(aviso);
                    registosAviso.Add(new RegistoRDFVoz
                    {
                        Registo = p.Registo, IdCompromisso = g.PK_Encargo,
                        Descricao = (produtos[0].Nome_Produto ?? "").Trim(),
                        Valor = dp.Total, Folio = pr.Folio, Rubrica = pr.Rubrica,
                        NumeroRDF = pr.NumeroRDF, NumeroFatura = pr.NumeroFatura,
                        DataFatura = pr.DataFatura, TipoConta = pr.TipoConta,
                        Conta = pr.Conta, DescricaoConta = pr.DescricaoConta,
                        ContaFornecedor = pr.ContaFornecedor, Analitica = pr.Analitica,
                    });
                }
            }
            if (erros.Count > 0) return ResultadoOperacao<PreviaRDF>.Falha(erros.ToArray());

            // The combined preview takes the number, key, folio and heading from the first record
            // and leaves the invoice and account fields blank. Both totals are the rounded sum of
            // the record values; for example, 40.10 and 59.90 give 100.00.
            var prev = new PreviaRDF
            {
                IdCompromisso = primeiro.PK_Encargo, NumeroCompromisso = primeiro.Numero_Compromisso, Fornecedor = fornecedor,
                NumeroRDF = iniciais[0], DataRDF = RegrasRN.DataVoz(dataRDFData),
                NumeroFatura = "", DataFatura = "", TipoConta = "", Conta = "", DescricaoConta = "",
                ContaFornecedor = previas[0].ContaFornecedor, Folio = previas[0].Folio, Rubrica = previas[0].Rubrica,
                TotalComIva = ContabilidadeDAL.DAL.UtilService.Arredonda(registosAviso.Sum(r => r.Valor), 2),
                OutroValor = false, Registos = registosAviso, Avisos = avisos,
                ValorRequisicao = ContabilidadeDAL.DAL.UtilService.Arredonda(registosAviso.Sum(r => r.Valor), 2),
            };
            return ResultadoOperacao<PreviaRDF>.Ok(prev, avisos);
        }

        /// <summary>
        /// Saves the records in order and stops at the first failure. Records saved before it are
        /// listed in r.Registos and reported through FalhaParcialSimplificado.
        /// </summary>
        private static ResultadoOperacao<RDFGravado> GravarSimplificado(
            ContextoOperacao ctx, PreviaRDF p, List<PreparadoRDF> preparados, List<PreviaRDF> previas, List<string> avisos)
        {
            var r = new RDFGravado { IdCompromisso = p.IdCompromisso, NumeroCompromisso = p.NumeroCompromisso,
                NumeroRDF = p.NumeroRDF, DataRDF = p.DataRDF, TotalComIva = p.TotalComIva };
            var gravacao = new GravacaoRDF(ctx);
            for (var i = 0; i < p.Registos.Count; i++)
            {
                var g = p.Registos[i];
                // preparados[i] and previas[i] line up with p.Registos[i] because PrepararSimplificado
                // builds all three in the same loop.
                var preparado = preparados[i];
                var falha = gravacao.GravarRegistoSimplificado(
                    preparado.Encargo, preparado.Produtos, previas[i], preparado.Lancamentos, preparado.Lancamentos9, preparado.Analitica, preparado.Anular);
                if (falha != null)
                {
                    // A supplier-account failure on the first record, with nothing saved yet,
                    // becomes the exact message that GuardarNaIdempotencia allows to retry. The
                    // same failure on a later record is reported as partial, and that result is
                    // stored.
                    r.Falhou = r.Registos.Count == 0 && falha == "não foi possível criar a conta do fornecedor"
                        ? "Não foi possível criar a conta do fornecedor; o RDF não ficou gravado."
                        : RegrasRDF.FalhaParcialSimplificado(r.Registos, g.Registo, falha);
                    return new ResultadoOperacao<RDFGravado> { Sucesso = false, Dados = r, Erros = new List<string> { r.Falhou }, Avisos = avisos };
                }
                r.Registos.Add(new RegistoRDFGravado { Registo = g.Registo, IdCompromisso = g.IdCompromisso, NumeroRDF = g.NumeroRDF });
            }
            return ResultadoOperacao<RDFGravado>.Ok(r, avisos);
        }
    }

    /// <summary>RDF gravado ou falhado.</summary>
    public class RDFGravado
    {
        public int IdCompromisso { get; set; }
        public int NumeroCompromisso { get; set; }
        public int NumeroRDF { get; set; }
        public string DataRDF { get; set; }
        public double TotalComIva { get; set; }
        /// <summary>
        /// Null when the save succeeded; otherwise the message returned as the error.
        /// </summary>
        public string Falhou { get; set; }
        /// <summary>
        /// Starts empty, so GravarSimplificado can add each record as it is saved.
        /// </summary>
        public List<RegistoRDFGravado> Registos { get; set; } = new List<RegistoRDFGravado>();
    }

    public class RegistoGravadoSimplificado
    {
        public int Registo { get; set; }
        public int IdCompromisso { get; set; }
        public int NumeroRN { get; set; }
        public int NumeroRDF { get; set; }
    }

    public class RegistoRDFGravado
    {
        public int Registo { get; set; }
        public int IdCompromisso { get; set; }
        public int NumeroRDF { get; set; }
    }
    /// <summary>
    /// One entry per prepared record in the simplified preview, copied mostly from that record's
    /// own preview.
    /// </summary>
    public class RegistoRDFVoz
    {
        public int Registo { get; set; }
        public int IdCompromisso { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// The record's value rounded to 2 decimals; these values are summed for the preview total.
        /// </summary>
        public double Valor { get; set; }
        public int Folio { get; set; }
        public string Rubrica { get; set; }
        public int NumeroRDF { get; set; }
        public string NumeroFatura { get; set; }
        public string DataFatura { get; set; }
        public string TipoConta { get; set; }
        public string Conta { get; set; }
        public string DescricaoConta { get; set; }
        public string ContaFornecedor { get; set; }
        public AnaliticaVoz Analitica { get; set; }
    }

    public class RegistoSimplificadoVoz
    {
        public int Registo { get; set; }
        public string Descricao { get; set; }
        public int IdProdutoExistente { get; set; }
        public double Valor { get; set; }
        public int IdFolio { get; set; }
        public int Folio { get; set; }
        public int IdClassificacao { get; set; }
        public string Rubrica { get; set; }
        public int IdRequisitante { get; set; }
        public string Requisitante { get; set; }
        public PreviaRDFCriacao Rdf { get; set; }
    }
}
