/*
 * Validates a request for a simplified spending commitment and, when asked, records it one expense
 * line at a time. Preparar does all the work in stages: access, supplier and NIF, resolving each
 * line, commitment and requisition numbers, dates and blocked months, RDF numbers, budget
 * shortfalls, warnings, then the journal entries and, when every line carries an RDF, that line's
 * RDF preparation. Validar returns only that preview; Gravar runs the same Preparar again and
 * feeds its out lists, index by index, into GravacaoSimplificado. A failure during recording stops
 * the loop and returns what was already recorded together with a message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Criação do compromisso simplificado, pela Acessibilidade: IVA a 0, um compromisso por
    /// registo, com ou sem RDF.
    /// </summary>
    public class CompromissoSimplificadoAcessService
    {
        #region Regras de acesso

        /// <summary>Null se o compromisso simplificado pode ser criado; senão, o motivo.</summary>
        public static string Acesso(ContextoOperacao ctx)
        {
            // The general commitment access rules are checked first, so their reason wins. ASE is
            // checked only once they pass, and null means access is allowed.
            string b = CompromissosAcessService.Acesso(ctx);
            if (b != null) return b;

            if (!ctx.TemAse)
                return "O compromisso simplificado só existe nas escolas com o Inovar ASE. Posso criar o compromisso a partir de uma RN autorizada.";

            return null;
        }

        #endregion

        #region Preparar

        /// <summary>O mesmo preparar do gravar, sem gravar nada — o utilizador ouve o resultado.</summary>
        public ResultadoOperacao<PreviaCompromissoSimplificado> Validar(ContextoOperacao ctx, PedidoCompromissoSimplificado pedido)
        {
            // These out values (entries, zero-VAT id, last commitment number, RDF preparations)
            // matter only when recording, so Validar drops them and keeps just the preview,
            // warnings and errors.
            List<List<DTOLancamentoContaPOC>> lancRN, lancComp;
            int idIvaZero, ultimo;
            List<PreparadoRDF> rdfX;
            List<PreviaRDF> rdfP;
            return Preparar(ctx, pedido, out lancRN, out lancComp, out idIvaZero, out ultimo, out rdfX, out rdfP);
        }

        #endregion

        #region Gravar

        /// <summary>
        /// Cria o compromisso com os registos todos. Com RDF, cada registo é gravado com o seu
        /// próprio RDF.
        /// </summary>
        public ResultadoOperacao<CompromissoSimplificadoGravado> Gravar(ContextoOperacao ctx, PedidoCompromissoSimplificado pedido)
        {
            // A null request skips this check, and Preparar then reports "Pedido vazio." An
            // incomplete request reports the access reason instead of the missing data whenever
            // access is refused.
            string falta = pedido == null ? null : RegrasSimplificado.PedidoGravacaoIncompleto(pedido);
            if (falta != null)
                return ResultadoOperacao<CompromissoSimplificadoGravado>.Falha(Acesso(ctx) ?? falta);

            List<List<DTOLancamentoContaPOC>> lancRN, lancComp;
            int idIvaZero, ultimo;
            List<PreparadoRDF> rdfX;
            List<PreviaRDF> rdfP;
            // Preparar runs again here instead of reusing an earlier Validar result, so numbers,
            // dates and budget are checked against the data as it is at recording time.
            ResultadoOperacao<PreviaCompromissoSimplificado> r = Preparar(
                ctx, pedido, out lancRN, out lancComp, out idIvaZero, out ultimo, out rdfX, out rdfP);
            if (!r.Sucesso)
                return ResultadoOperacao<CompromissoSimplificadoGravado>.Falha(r.Erros.ToArray());

            PreviaCompromissoSimplificado p = r.Dados;

            // rdfP has entries only when every line had an RDF and Preparar succeeded, because
            // ErrosRDFSemBD rejects requests that mix lines with and without one.
            if (rdfP.Count > 0)
                return GravarComRDF(ctx, p, lancRN, idIvaZero, ultimo, rdfX, rdfP, r.Avisos);

            // Every line of this commitment is recorded under this one batch identifier.
            string lote = Guid.NewGuid().ToString();
            // The last commitment number is passed on only when RegrasCompromisso.ForaDaSequencia
            // holds for the suggested number; otherwise GravarRegisto receives null.
            int? ult = RegrasCompromisso.ForaDaSequencia(p.NumeroCompromisso, ultimo) ? ultimo : null;

            GravacaoSimplificado gravar = new GravacaoSimplificado(ctx);
            CompromissoSimplificadoGravado g = new CompromissoSimplificadoGravado
            {
                NumeroCompromisso = p.NumeroCompromisso, NumeroRequisicao = p.NumeroRequisicao, Total = p.Total
            };

            // Lines are recorded in order, and index i matches lancRN[i] and lancComp[i], which
            // Preparar built in the same order as p.Registos.
            for (int i = 0; i < p.Registos.Count; i++)
            {
                RegistoSimplificadoVoz reg = p.Registos[i];
                try
                {
                    int n;
                    // n receives the RN number that is reported back for this line.
                    int id = gravar.GravarRegisto(p, reg, lote, idIvaZero, lancRN[i], lancComp[i], ult, out n);
                    g.Gravados.Add(new RegistoGravadoSimplificado
                    {
                        Registo = reg.Registo, IdCompromisso = id, NumeroRN = n
                    });
                }
                catch (Exception ex)
                {
                    // Nunca um retorno parcial escondido: falhou aqui, e diz-se o que ficou.
                    Trace.TraceError("Acessibilidade: " + ex);
                    g.Falhou = RegrasSimplificado.FalhaParcial(g.Gravados, reg.Registo, "ocorreu um erro ao gravar");
                    return new ResultadoOperacao<CompromissoSimplificadoGravado>
                    {
                        Sucesso = false, Dados = g, Erros = new List<string> { g.Falhou }, Avisos = r.Avisos
                    };
                }
            }

            return ResultadoOperacao<CompromissoSimplificadoGravado>.Ok(g, r.Avisos);
        }

        /// <summary>
        /// Grava cada registo do compromisso simplificado com o seu RDF.
        /// Numa falha a meio diz-se o que ficou gravado.
        /// </summary>
        private static ResultadoOperacao<CompromissoSimplificadoGravado> GravarComRDF(
            ContextoOperacao ctx, PreviaCompromissoSimplificado p,
            List<List<DTOLancamentoContaPOC>> lancRN, int idIvaZero, int ultimo,
            List<PreparadoRDF> rdfX, List<PreviaRDF> rdfP, List<string> avisos)
        {
            // This mirrors Gravar: one batch identifier for all lines and the same out-of-sequence
            // rule for ult.
            string lote = Guid.NewGuid().ToString();
            int? ult = RegrasCompromisso.ForaDaSequencia(p.NumeroCompromisso, ultimo) ? ultimo : null;

            GravacaoSimplificado gravar = new GravacaoSimplificado(ctx);
            CompromissoSimplificadoGravado g = new CompromissoSimplificadoGravado
            {
                NumeroCompromisso = p.NumeroCompromisso, NumeroRequisicao = p.NumeroRequisicao, Total = p.Total
            };

            for (int i = 0; i < p.Registos.Count; i++)
            {
                RegistoSimplificadoVoz reg = p.Registos[i];
                // The message starts out generic and is passed by ref, so GravarRegistoComRDF can
                // change it to describe the step that was running when it threw. The trace and the
                // failure message then use that text.
                string de = "ocorreu um erro ao gravar";
                try
                {
                    int n;
                    int id = gravar.GravarRegistoComRDF(p, reg, lote, idIvaZero, lancRN[i],
                        rdfX[i], rdfP[i], ult, out n, ref de);
                    // The RDF number comes from the preview that Preparar made for the same index.
                    g.Gravados.Add(new RegistoGravadoSimplificado
                    {
                        Registo = reg.Registo, IdCompromisso = id, NumeroRN = n, NumeroRDF = rdfP[i].NumeroRDF
                    });
                }
                catch (Exception ex)
                {
                    // The trace names the commitment number, the line and the step, so a partial
                    // failure can be located.
                    Trace.TraceError("Acessibilidade: compromisso simplificado nº " + p.NumeroCompromisso
                        + " com RDF, registo " + reg.Registo + " (" + de + "): " + ex);
                    g.Falhou = RegrasSimplificado.FalhaParcialComRDF(g.Gravados, reg.Registo, de);
                    return new ResultadoOperacao<CompromissoSimplificadoGravado>
                    {
                        Sucesso = false, Dados = g, Erros = new List<string> { g.Falhou }, Avisos = avisos
                    };
                }
            }

            return ResultadoOperacao<CompromissoSimplificadoGravado>.Ok(g, avisos);
        }

        #endregion

        #region Validação sem base de dados

        /// <summary>
        /// Os erros do pedido do RDF que não precisam da base de dados.
        /// </summary>
        public static List<string> ErrosRDFSemBD(PedidoCompromissoSimplificado pedido)
        {
            // When no line has an RDF, the list comes back empty: the RDF is optional, but only
            // for the whole request.
            List<string> erros = new List<string>();
            if (pedido == null || pedido.Registos == null || !pedido.Registos.Any(r => r != null && r.Rdf != null))
                return erros;
            if (pedido.Registos.Any(r => r == null || r.Rdf == null))
            {
                erros.Add("Com RDF, todos os registos levam o RDF: diga-o em todos.");
                return erros;
            }
            for (int i = 0; i < pedido.Registos.Count; i++)
            {
                // Lines are numbered from 1 in the messages, and each line's account type is
                // checked on its own, so every bad line is reported.
                string e = RegrasRDF.ValidarTipoContaRegisto(i + 1, pedido.Registos[i].Rdf.TipoConta);
                if (e != null) erros.Add(e);
            }
            return erros;
        }

        #endregion

        #region Coração partilhado

        /// <summary>
        /// The out values are set first, so a failure at any stage leaves them as zeros and empty
        /// lists. Each stage collects all of its errors and returns them together before the next
        /// stage starts.
        /// </summary>
        private ResultadoOperacao<PreviaCompromissoSimplificado> Preparar(ContextoOperacao ctx, PedidoCompromissoSimplificado pedido,
            out List<List<DTOLancamentoContaPOC>> lancRN, out List<List<DTOLancamentoContaPOC>> lancComp,
            out int idIvaZero, out int ultimoCompromisso, out List<PreparadoRDF> rdfX, out List<PreviaRDF> rdfP)
        {
            lancRN = new List<List<DTOLancamentoContaPOC>>();
            lancComp = new List<List<DTOLancamentoContaPOC>>();
            idIvaZero = 0;
            ultimoCompromisso = 0;
            rdfX = new List<PreparadoRDF>();
            rdfP = new List<PreviaRDF>();

            // Access is checked before the request is looked at, so a user without access hears
            // only that.
            string semAcesso = Acesso(ctx);
            if (semAcesso != null) return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha(semAcesso);
            if (pedido == null) return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha("Pedido vazio.");
            if (pedido.IdFornecedor <= 0) return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha("Indique o fornecedor.");
            // The RDF checks that need no database run before any catalogue is built.
            List<string> erroRDF = ErrosRDFSemBD(pedido);
            if (erroRDF.Count > 0) return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha(erroRDF.ToArray());
            // Com RDF, cada despesa é uma conta diferente — o RDF (PreparacaoRDF) gere as várias.
            bool comRDF = pedido.Registos != null && pedido.Registos.Any(r => r != null && r.Rdf != null);

            CatalogoCompromissos catalogo = new CatalogoCompromissos(ctx);
            CatalogoSimplificado catSimpl = new CatalogoSimplificado(ctx);

            DTOFornecedor fornecedor = catalogo.Fornecedor(pedido.IdFornecedor);
            if (fornecedor == null) return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha("Fornecedor inválido.");
            if (!RegrasCompromisso.NifValido(catalogo.Nif(pedido.IdFornecedor)))
                return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha("Fornecedor com NIF inválido.");
            // A null supplier name becomes an empty string, and the name is trimmed.
            string nomeFornecedor = (fornecedor.Nome_Fornecedor ?? "").Trim();

            if (pedido.Registos == null || pedido.Registos.Count == 0)
                return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha("Diga pelo menos um registo (descrição e valor).");

            // Os produtos primeiro, de uma vez — e só depois o orçamento.
            List<string> erros = new List<string>();
            List<RegistoSimplificadoVoz> registos = new List<RegistoSimplificadoVoz>();
            // Null lines are reported but the loop continues, so all line errors are heard at
            // once. After the return below, registos lines up one-to-one with pedido.Registos.
            for (int i = 0; i < pedido.Registos.Count; i++)
            {
                PedidoRegistoSimplificado r = pedido.Registos[i];
                if (r == null) { erros.Add("Registo " + (i + 1) + ": vazio."); continue; }
                registos.Add(catSimpl.Resolver(i + 1, r, erros));
            }
            if (erros.Count > 0) return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha(erros.ToArray());

            DateTime hoje;
            // ultimoCompromisso is also an out value, which Gravar uses for the out-of-sequence
            // rule. hoje is the date the catalogue returns with it.
            ultimoCompromisso = catalogo.UltimoCompromisso(out hoje);
            int numeroSugerido = RegrasCompromisso.NumeroCompromisso(ultimoCompromisso, catalogo.NumeroFixo(pedido.IdFornecedor));
            // The requisition number follows the last one: for a last number of 57, the suggestion
            // is 58. A requested number that is absent or not positive is ignored. Any other
            // requested number must equal the suggestion, so a request for 57 here fails with
            // NumerosMudaram.
            int requisicaoSugerida = catalogo.UltimoNumeroRequisicao() + 1;

            // Os números pedidos já não são os seguintes: os dados mudaram entretanto.
            if ((pedido.NumeroCompromisso.HasValue && pedido.NumeroCompromisso.Value > 0 && pedido.NumeroCompromisso.Value != numeroSugerido)
                || (pedido.NumeroRequisicao.HasValue && pedido.NumeroRequisicao.Value > 0 && pedido.NumeroRequisicao.Value != requisicaoSugerida))
                return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha(RegrasCompromisso.NumerosMudaram(numeroSugerido, requisicaoSugerida));

            // Dates are checked against the calendar year that UtilService derives from the
            // context year.
            int ano = UtilService.GetAnoCivilCorreto(ctx.Ano);

            // An empty or unreadable date falls back to the catalogue default computed from hoje,
            // and the result is then validated against the year.
            DateTime? dataC = ValidadorOrcamento.LerData(pedido.DataCompromisso,
                catalogo.DataCompromissoPorDefeito(hoje));
            erros.AddRange(RegrasCompromisso.ValidarData("do Compromisso", dataC, ano));

            // The default requisition date comes from the last requisition date and the year.
            DateTime? dataR = ValidadorOrcamento.LerData(pedido.DataRequisicao, RegrasCompromisso.DataRequisicaoPorDefeito(catalogo.UltimaDataRequisicao(), ano));
            erros.AddRange(RegrasCompromisso.ValidarData("da Requisição", dataR, ano));
            bool mesReqBloqueado = false;
            // The checks below use .Value, so they run only when both dates passed validation.
            if (erros.Count == 0)
            {
                // The requisition date is checked against the suggested requisition number only
                // when it differs from the commitment date.
                if (dataC.Value.Date != dataR.Value.Date)
                {
                    string maior = catalogo.DataRequisicaoInvalida(requisicaoSugerida, dataR.Value);
                    if (maior != null) erros.Add(maior);
                }
                // A data da Requisição não pode ficar num mês bloqueado.
                if (catalogo.MesesBloqueados(dataR.Value.Year).Contains(dataR.Value.Month))
                {
                    // This flag stops the lancamentos default below from adding a second
                    // blocked-month error for the same month.
                    mesReqBloqueado = true;
                    erros.Add("Não foi possível gravar devido ao mês respetivo (Requisição) estar bloqueado.");
                }
            }

            // A data dos lançamentos: sem ela, a da Requisição, se for do ano e o mês não
            // estiver bloqueado.
            DateTime? dataL = null;
            // When the block above was skipped because of an earlier date error, mesReqBloqueado
            // stays false. The month is then checked again here before the requisition date is
            // used as the default.
            if (string.IsNullOrWhiteSpace(pedido.DataLancamentos))
            {
                if (dataR.HasValue && dataR.Value.Year == ano && !mesReqBloqueado)
                {
                    if (catalogo.MesesBloqueados(dataR.Value.Year).Contains(dataR.Value.Month))
                        erros.Add(RegrasSimplificado.LancamentosNoMesBloqueado(dataR.Value));
                    else dataL = RegrasSimplificado.DataLancamentosPorDefeito(dataR.Value);
                }
            }
            else
            {
                // A typed date is parsed with DateTime.MinValue as the fallback. Blocked months
                // are looked up only for a parsed date, and null is passed otherwise.
                dataL = ValidadorOrcamento.LerData(pedido.DataLancamentos, DateTime.MinValue);
                erros.AddRange(RegrasCompromisso.ValidarDataLancamentos(dataL, ano,
                    dataL.HasValue ? catalogo.MesesBloqueados(dataL.Value.Year) : null));
            }

            // O RDF: números e data de todos, validados por PreparacaoRDF.
            PreparacaoRDF preparacao = null;
            // Without an RDF, these defaults are left unused.
            List<int> rdfNumeros = new List<int>();
            DateTime dataHojeRDF = DateTime.Today;
            if (comRDF)
            {
                // The RDF numbers and date are settled for all lines in one call. The call
                // receives a zero per line and the number requested on each line, and it fills
                // rdfNumeros and dataHojeRDF.
                preparacao = new PreparacaoRDF(ctx, new CatalogoRDF(ctx), catalogo);
                erros.AddRange(preparacao.NumerosEDataSimplificado(
                    registos.Select(r => 0).ToList(), null,
                    pedido.Registos.Select(r => r.Rdf.NumeroRDF).ToList(), pedido.DataRDF,
                    out rdfNumeros, out dataHojeRDF));

                for (int i = 0; i < pedido.Registos.Count; i++)
                {
                    // Each invoice date is checked without the database, and its message is
                    // prefixed with the line number.
                    string erroFatura = RegrasRDF.ValidarDataFatura(pedido.Registos[i].Rdf.DataFatura);
                    if (erroFatura != null) erros.Add(RegrasRDF.PrefixoRegisto(i + 1, erroFatura));
                }
            }
            if (erros.Count > 0) return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha(erros.ToArray());

            // The preview carries the suggested numbers: any requested number has already been
            // shown to equal them.
            PreviaCompromissoSimplificado p = new PreviaCompromissoSimplificado
            {
                IdFornecedor = pedido.IdFornecedor,
                Fornecedor = nomeFornecedor,
                NumeroCompromisso = numeroSugerido,
                DataCompromisso = RegrasRN.DataVoz(dataC.Value),
                NumeroRequisicao = requisicaoSugerida,
                DataRequisicao = RegrasRN.DataVoz(dataR.Value),
                DataLancamentos = RegrasRN.DataVoz(dataL.Value),
                NumeroCabimentoFixo = catSimpl.NumeroCabimentoFixo(pedido.IdFornecedor),
                Registos = registos
            };
            // The total is rounded to two decimals. For example, lines of 12.5 and 7.25 give
            // 19.75.
            p.Total = UtilService.Arredonda(registos.Sum(r => r.Valor), 2);

            // Cabimento acima do orçamento disponível.
            p.Faltas = RegrasSimplificado.Faltas(registos, catSimpl.OrcamentoECabimento);
            // Shortfalls fail the preparation but still return p, so the caller can present the
            // lines and amounts along with one message per shortfall and a closing sentence.
            if (p.Faltas.Count > 0)
            {
                new CatalogoRN(ctx).CompletarTipos(p.Faltas);
                List<string> mensagens = p.Faltas.Select(RegrasRN.Mensagem).ToList();
                mensagens.Add("Não pode assumir cabimentos sem que exista disponibilidade orçamental.");
                return new ResultadoOperacao<PreviaCompromissoSimplificado>
                {
                    Sucesso = false, Erros = mensagens, Dados = p
                };
            }

            // Warnings never block the operation: supplier certificates, a fixed-number notice,
            // duplicate numbers and new products are all reported alongside a successful result.
            List<string> avisos = catalogo.AvisosCertidoes(pedido.IdFornecedor);
            string avisoNumero = RegrasCompromisso.AvisoNumeroFixo(numeroSugerido, ultimoCompromisso);
            if (avisoNumero != null)
            {
                avisos.Add(avisoNumero);
                // Another supplier holding the same number is checked only when the fixed-number
                // notice applies.
                if (catalogo.MesmoNumeroOutroFornecedor(numeroSugerido, pedido.IdFornecedor))
                    avisos.Add("Já existe este compromisso associado a outro Fornecedor.");
            }
            if (catalogo.RequisicaoJaExiste(requisicaoSugerida))
                avisos.Add("Já existe um compromisso com este número de Requisição.");
            // A line whose product does not exist yet (id 0) gets a warning for each such line.
            foreach (RegistoSimplificadoVoz r in registos.Where(x => x.IdProdutoExistente == 0))
                avisos.Add("Registo " + r.Registo + ": produto novo (fica criado como no ecrã).");

            // Os lançamentos de cada registo, pelo código comum de GravacaoSimplificado.
            GravacaoSimplificado gravar = new GravacaoSimplificado(ctx);
            // The zero-VAT id is looked up once and shared by every line's entries and products.
            idIvaZero = catSimpl.IdIvaZero();
            // Entries are built for every line even after another line's entries failed
            // validation, so all errors are gathered, and both lists stay aligned with registos.
            foreach (RegistoSimplificadoVoz r in registos)
            {
                List<DTOLancamentoContaPOC> lrn = gravar.LancamentosRN(r, dataL.Value, idIvaZero);
                List<DTOLancamentoContaPOC> lcomp = gravar.LancamentosCompromisso(p, r, dataL.Value);

                foreach (string erroLanc in gravar.ValidarLancamentos(lrn, lcomp, r.Valor))
                    erros.Add("Registo " + r.Registo + ": " + erroLanc);
                lancRN.Add(lrn);
                lancComp.Add(lcomp);
            }

            // O RDF de cada registo, preparado para o gravar.
            if (comRDF && erros.Count == 0)
            {
                // Each line becomes its own RDF, with a single line at VAT 0 whose totals equal
                // the line's value.
                for (int i = 0; i < registos.Count; i++)
                {
                    RegistoSimplificadoVoz r = registos[i];
                    PedidoRDFCriacao rdf = pedido.Registos[i].Rdf;
                    DadosCompromissoRDF compromisso = new DadosCompromissoRDF
                    {
                        Encargo = GravacaoSimplificado.Encargo(p, r, ""),
                        Fornecedor = nomeFornecedor,
                        Produtos = new List<DTOEncargoProduto> { GravacaoSimplificado.Produto(r, idIvaZero) },
                        Linhas = new List<LinhaRDFVoz> { new LinhaRDFVoz
                        {
                            Linha = 1, Produto = r.Descricao, TotalSemIva = r.Valor, TaxaIva = 0,
                            TotalComIva = r.Valor
                        } },
                        Total = r.Valor,
                        ValorRequisicao = r.Valor,
                        OutroValor = false,
                        Simplificado = true
                    };
                    // The RDF number comes from rdfNumeros, which NumerosEDataSimplificado
                    // returned, and not straight from the request. Every line shares the request's
                    // DataRDF.
                    PedidoRDFCriacao peConta = new PedidoRDFCriacao
                    {
                        NumeroRDF = rdfNumeros[i], DataRDF = pedido.DataRDF,
                        NumeroFatura = rdf.NumeroFatura, DataFatura = rdf.DataFatura,
                        TipoConta = rdf.TipoConta, Conta = rdf.Conta,
                        IdLancamentoTipo = rdf.IdLancamentoTipo, LancamentoTipo = rdf.LancamentoTipo
                    };
                    PreparadoRDF prep;
                    ResultadoOperacao<PreviaRDF> rp = preparacao.Preparar(compromisso, peConta, false,
                        rdfNumeros[i], dataHojeRDF, out prep);
                    if (!rp.Sucesso)
                    {
                        erros.AddRange(rp.Erros.Select(m => RegrasRDF.PrefixoRegisto(r.Registo, m)));
                        // A skipped line leaves rdfX and rdfP shorter than registos, but the
                        // errors added here make the final check fail, so Gravar never indexes
                        // them.
                        continue;
                    }
                    // The line's RDF preview is kept on the preview line, so Validar also shows
                    // it.
                    r.Rdf = PreviaRDFCriacao.De(rp.Dados);
                    rdfX.Add(prep);
                    rdfP.Add(rp.Dados);
                    // Os avisos do RDF valem para a criação inteira — entram uma vez.
                    foreach (string a in rp.Avisos.Where(a => !avisos.Contains(a)))
                        avisos.Add(a);
                }
            }

            // Errors from entries or RDF preparation discard the preview, unlike the shortfall
            // failure above.
            if (erros.Count > 0) return ResultadoOperacao<PreviaCompromissoSimplificado>.Falha(erros.ToArray());
            return ResultadoOperacao<PreviaCompromissoSimplificado>.Ok(p, avisos);
        }

        #endregion
    }

    /// <summary>O que ficou gravado de cada registo.</summary>
    public class CompromissoSimplificadoGravado
    {
        public int NumeroCompromisso { get; set; }
        public int NumeroRequisicao { get; set; }
        public double Total { get; set; }
        /// <summary>
        /// Starts as an empty list, so the recording loops can add to it without a null check.
        /// </summary>
        public List<RegistoGravadoSimplificado> Gravados { get; set; } = new List<RegistoGravadoSimplificado>();
        /// <summary>
        /// Stays null on full success, and holds the RegrasSimplificado message after a partial
        /// failure.
        /// </summary>
        public string Falhou { get; set; }
    }

    /// <summary>A conta do RDF.</summary>
    public class ContaRDFVoz
    {
        public string Conta { get; set; }
        public string Descricao { get; set; }
    }

    /// <summary>
    /// Os dados do compromisso que o RDF reutiliza ao ser preparado e gravado.
    /// </summary>
    public class DadosCompromissoRDF
    {
        /// <summary>
        /// In this document these fields are filled per line by Preparar, with Simplificado true,
        /// OutroValor false and Total equal to ValorRequisicao. Guardados is not set here, so it
        /// keeps its empty list.
        /// </summary>
        public DTOEncargo Encargo;
        public string Fornecedor;
        public List<DTOEncargoProduto> Produtos = new List<DTOEncargoProduto>();
        public List<DTOLancamentoContaPOC> Guardados = new List<DTOLancamentoContaPOC>();
        public List<LinhaRDFVoz> Linhas = new List<LinhaRDFVoz>();
        public double Total;
        public double ValorRequisicao;
        public bool OutroValor;
        public bool Simplificado;
    }
}
