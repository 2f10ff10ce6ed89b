/*
 * Authorizes supplier payments by voice, in two stages that share one preparation path. Every
 * public entry point first runs Acesso. Preparar then reads the commitments, either as dictated or
 * from a supplier's pending list, applies the lot, date, locked-month and numbering rules, and
 * builds the preview with its funds warnings. Validar returns only that preview. Gravar repeats
 * Preparar under a static lock, and GravarLote then writes the authorization date for the whole
 * lot, rereads each record to confirm it, and logs the ones authorized without funds. The result
 * is full success, a partial save or a failure, and GuardarNaIdempotencia uses that to decide
 * which results are kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Autorizar Pagamento por voz.
    ///
    ///   Validar — a pré-visualização da autorização: compromissos, data, número e avisos de fundos
    ///   Gravar  — autoriza: a data é gravada nos compromissos todos (EncargosService.UpdateDataAutorizacaoPagamento)
    ///            e cada compromisso é relido para confirmar que ficou autorizado
    ///
    /// Validar e gravar preparam o lote da mesma maneira; gravar tem o passo de gravar a mais.
    /// </summary>
    public class AutorizacaoAcessService
    {
        // Os textos da pré-visualização
        public const string AntesDe2022 = "Nesta versão a voz só autoriza pagamentos a partir de 2022.";
        public const string DigaQual = "Diga o número do RDF ou do compromisso, ou o fornecedor.";
        public const string DataInvalida = "Data inválida. Diga a data como dia, mês e ano.";
        /// <summary>
        /// The placeholder receives the lot number that Preparar has just computed, so the user
        /// hears the new number before validating again.
        /// </summary>
        public const string NumeroMudou = "O número da autorização passou a {0}.";
        public const string CompromissoMudou = "O compromisso mudou desde a validação; valide de novo.";
        public const string CompromissoMudouEntretanto = "O compromisso {0} mudou entretanto; prepare de novo.";
        /// <summary>
        /// AvisosFundos fills the three placeholders with the RDF list, the expense and the
        /// balance. Its plural form is made by replacing the exact text "para o RDF ", so that
        /// wording must stay in step with that replacement.
        /// </summary>
        public const string AvisoSemFundos = "Atenção: não há fundos para o RDF {0} (despesa {1}, saldo {2}).";
        public const string MantemNumero = "O RDF {0} mantém o número de autorização {1}.";
        public const string SemPendentes = "O fornecedor {0} não tem RDF por autorizar neste ano.";
        public const string NadaGravado = "Não foi possível autorizar o pagamento; nada ficou gravado. Tente de novo.";
        /// <summary>
        /// This log type is used both when the log entry is written and in the trace message
        /// written if logging fails.
        /// </summary>
        public const string TipoLogSemSaldo = "AUTORIZ-PAGAMENTO-SEM-SALDO";

        /// <summary>
        /// Decides the self-payment permission, and Acesso reaches it only after the other checks.
        /// By default it builds a CatalogoPagamentos for the context on every call.
        /// </summary>
        private readonly Func<ContextoOperacao, bool> _temAutopagto;
        /// <summary>
        /// The source of today's date. Injecting it pins the default date and the date checks to a
        /// known day.
        /// </summary>
        private readonly Func<DateTime> _hoje;

        /// <summary>
        /// Uses the default permission check and the system clock.
        /// </summary>
        public AutorizacaoAcessService() : this(null, null) { }

        public AutorizacaoAcessService(Func<ContextoOperacao, bool> temAutopagto, Func<DateTime> hoje = null)
        {
            _temAutopagto = temAutopagto ?? (c => new CatalogoPagamentos(c).TemAutopagto());
            _hoje = hoje ?? (() => DateTime.Today);
        }

        // --------------------------------------------------------------
        // O Acesso
        // --------------------------------------------------------------

        /// Devolve o motivo da recusa, ou null quando o utilizador pode autorizar pagamentos
        public static string Acesso(ContextoOperacao ctx, Func<bool> temAutopagto)
        {
            // The checks run in a fixed order: the year, then the consult-only profile, then the
            // ASE accounting profile, then PodeAutorizar, then self-payment. With Ano 2021 the
            // answer is AntesDe2022 whatever the profiles are, and the two profile refusals apply
            // even to users who PodeAutorizar would accept.
            if (ctx.Ano < 2022)
                return AntesDe2022;
            if (PermissoesVoz.SoConsulta(ctx.Perfis, ctx.UtilizadorInovar))
                return "Não tem permissão para autorizar pagamentos.";
            if (RegrasCompromisso.PerfilContabilidadeASE(ctx.Perfis, ctx.UtilizadorInovar))
                return "Não tem permissão para autorizar pagamentos.";
            if (RegrasAutorizacao.PodeAutorizar(false, ctx.UtilizadorInovar, ctx.Perfis))
                return null;
            // A null delegate counts as having no permission.
            if (temAutopagto == null || !temAutopagto())
                return "Não tem permissão para autorizar pagamentos.";
            return null;
        }

        /// <summary>
        /// Wraps the injected delegate in a lambda, so the permission catalogue is only built when
        /// Acesso actually reaches that check.
        /// </summary>
        private string Acesso(ContextoOperacao ctx)
        {
            return Acesso(ctx, () => _temAutopagto(ctx));
        }

        /// Os RDF por autorizar da escola, ou de um fornecedor
        public ResultadoOperacao<PaginaPorAutorizar> PorAutorizar(ContextoOperacao ctx, string fornecedor, string texto, int pagina)
        {
            // With no supplier text, idFornecedor stays 0 and goes straight to the catalogue,
            // which is the same value ResolverFornecedor passes to PorAutorizar.
            string recusa = Acesso(ctx);
            if (recusa != null)
                return ResultadoOperacao<PaginaPorAutorizar>.Falha(recusa);
            CatalogoPagamentos catalogo = new CatalogoPagamentos(ctx);
            int idFornecedor = 0;
            if (!string.IsNullOrWhiteSpace(fornecedor))
            {
                string erro;
                FornecedorRN rn = ResolverFornecedor(ctx, catalogo, fornecedor, out erro);
                if (rn == null)
                    return ResultadoOperacao<PaginaPorAutorizar>.Falha(erro);
                idFornecedor = rn.IdFornecedor;
            }
            return ResultadoOperacao<PaginaPorAutorizar>.Ok(catalogo.PaginaPorAutorizar(idFornecedor, texto, pagina), null);
        }

        // --------------------------------------------------------------
        // Validar — a pré-visualização antes de gravar
        // --------------------------------------------------------------

        public ResultadoOperacao<PreviaAutorizacao> Validar(ContextoOperacao ctx, PedidoAutorizacao pedido)
        {
            // Throws away the lot and the states; only Gravar uses them.
            string recusa = Acesso(ctx);
            if (recusa != null)
                return ResultadoOperacao<PreviaAutorizacao>.Falha(recusa);
            if (pedido == null)
                return ResultadoOperacao<PreviaAutorizacao>.Falha("Pedido vazio.");
            List<DTOEncargo> lote;
            List<EstadoPagamentoVoz> estados;
            return Preparar(ctx, pedido, out lote, out estados);
        }

        // --------------------------------------------------------------
        // Gravar
        // --------------------------------------------------------------

        /// Prepara de novo o lote e autoriza os pagamentos
        public ResultadoOperacao<AutorizacaoGravada> Gravar(ContextoOperacao ctx, PedidoAutorizacao pedido)
        {
            string recusa = Acesso(ctx);
            if (recusa != null)
                return ResultadoOperacao<AutorizacaoGravada>.Falha(recusa);
            if (pedido == null)
                return ResultadoOperacao<AutorizacaoGravada>.Falha("Pedido vazio.");
            // The completeness check applies only to writing, and it runs before taking the lock.
            string incompleto = RegrasAutorizacao.PedidoGravacaoIncompleto(pedido);
            if (incompleto != null)
                return ResultadoOperacao<AutorizacaoGravada>.Falha(incompleto);
            // Uma gravação de cada vez: o número da autorização não pode repetir-se
            lock (Gravacao)
            {
                List<DTOEncargo> lote;
                List<EstadoPagamentoVoz> estados;
                // Preparar runs again inside the lock, so the next authorization number, the funds
                // and the commitment states are read fresh for this write. The lock is a static
                // object, so writes are serialized across every instance in the process.
                ResultadoOperacao<PreviaAutorizacao> previa = Preparar(ctx, pedido, out lote, out estados);
                if (!previa.Sucesso)
                    return ResultadoOperacao<AutorizacaoGravada>.Falha(previa.Erros.ToArray());
                return GravarLote(ctx, previa.Dados, lote, estados, previa.Avisos);
            }
        }

        /// O resultado que se guarda para a idempotência: o sucesso, ou uma gravação parcial
        public static bool GuardarNaIdempotencia(ResultadoOperacao<AutorizacaoGravada> r)
        {
            // Partial saves are kept as well as successes, because some commitments are already
            // authorized. Validation failures and NadaGravado carry no Falhou and are not kept, so
            // a retry runs the whole process again.
            if (r == null)
                return false;
            return r.Sucesso || (r.Dados != null && r.Dados.Falhou != null);
        }

        // --------------------------------------------------------------

        /// O percurso comum ao validar e ao gravar: ler, validar, avisar e montar a pré-visualização
        private ResultadoOperacao<PreviaAutorizacao> Preparar(ContextoOperacao ctx, PedidoAutorizacao pedido,
            out List<DTOEncargo> lote, out List<EstadoPagamentoVoz> estados)
        {
            // The out lists start empty, so every early failure returns empty lists.
            lote = new List<DTOEncargo>();
            estados = new List<EstadoPagamentoVoz>();
            // Os compromissos sem nenhum número positivo não contam
            List<PedidoCompromissoPagamento> ditos = (pedido.Compromissos ?? new List<PedidoCompromissoPagamento>())
                .Where(TemAlgo).ToList();
            // The supplier text is trimmed, and an empty string stands for no supplier.
            string fornecedor = (pedido.Fornecedor ?? "").Trim();
            if (ditos.Count == 0 && fornecedor == "")
                return ResultadoOperacao<PreviaAutorizacao>.Falha(DigaQual);
            // The limit is counted on what was dictated, before any reads. RDF 5 said twice counts
            // as 1, but an id and an RDF of the same commitment count as 2, because they only
            // merge after reading.
            int limite = Distintos(ditos);
            if (limite > RegrasAutorizacao.MaximoPorLote)
                return ResultadoOperacao<PreviaAutorizacao>.Falha(string.Format(
                    RegrasAutorizacao.MuitosCompromissos, limite));
            DateTime? dataPedida = null;
            // The date is optional and must be exactly yyyy-MM-dd. "2024-3-5" gives DataInvalida,
            // and a missing date is replaced later by DataPorDefeito.
            if (!string.IsNullOrWhiteSpace(pedido.Data))
            {
                DateTime d;
                if (!DateTime.TryParseExact(pedido.Data.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out d))
                    return ResultadoOperacao<PreviaAutorizacao>.Falha(DataInvalida);
                dataPedida = d.Date;
            }
            CatalogoPagamentos catalogo = new CatalogoPagamentos(ctx);
            List<string> erros = new List<string>();
            List<DTOEncargo> compromissos = new List<DTOEncargo>();
            // When commitments are dictated, the supplier only narrows the RDF and
            // commitment-number lookups. The supplier's pending list is used only when nothing was
            // dictated.
            if (ditos.Count > 0)
            {
                foreach (PedidoCompromissoPagamento c in ditos)
                {
                    // Ler adds its errors to the list instead of stopping, so every unresolved
                    // commitment is reported together.
                    DTOEncargo e = Ler(ctx, catalogo, c, fornecedor == "" ? null : fornecedor, erros);
                    if (e != null)
                        compromissos.Add(e);
                }
            }
            else
            {
                string erro;
                FornecedorRN rn = ResolverFornecedor(ctx, catalogo, fornecedor, out erro);
                if (rn == null)
                    return ResultadoOperacao<PreviaAutorizacao>.Falha(erro);
                // The supplier path needs its own limit of 10, because Distintos never sees these
                // pending commitments.
                List<EstadoPagamentoVoz> pendentes = catalogo.PorAutorizar(rn.IdFornecedor);
                if (pendentes.Count == 0)
                    return ResultadoOperacao<PreviaAutorizacao>.Falha(string.Format(SemPendentes, rn.Nome));
                if (pendentes.Count > RegrasAutorizacao.MaximoPorLote)
                    return ResultadoOperacao<PreviaAutorizacao>.Falha(string.Format(
                        RegrasAutorizacao.MuitosCompromissos, pendentes.Count));
                EncargosService envolve = new EncargosService();
                foreach (EstadoPagamentoVoz e in pendentes)
                {
                    // Commitments that GetEncargo returns as null are skipped without an error.
                    DTOEncargo c = envolve.GetEncargo(e.IdCompromisso);
                    if (c != null)
                        compromissos.Add(c);
                }
            }
            // Distinct merges repeated messages, for example CompromissoMudou raised for two
            // different ids.
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaAutorizacao>.Falha(erros.Distinct().ToArray());
            // O mesmo compromisso dito de duas formas conta uma vez
            compromissos = compromissos.GroupBy(e => e.PK_Encargo).Select(g => g.First()).ToList();
            List<EstadoPagamentoVoz> estadosCompromissos = compromissos.Select(catalogo.Estado).ToList();
            foreach (EstadoPagamentoVoz e in estadosCompromissos)
            {
                // Refusals for single commitments are all collected first. The lot-wide rules run
                // only when none of the commitments was refused.
                string recusa = RecusaNoLote(e);
                if (recusa != null)
                    erros.Add(recusa);
            }
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaAutorizacao>.Falha(erros.ToArray());
            erros.AddRange(RegrasAutorizacao.ValidarLote(estadosCompromissos));
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaAutorizacao>.Falha(erros.ToArray());
            DateTime hoje = _hoje().Date;
            // ano comes from GetAnoCivilCorreto applied to the context year. Both the default date
            // and the date validation use it.
            int ano = UtilService.GetAnoCivilCorreto(ctx.Ano);
            DateTime data = dataPedida ?? RegrasAutorizacao.DataPorDefeito(hoje, ano);
            // A data e os meses bloqueados do ano da data
            erros.AddRange(RegrasAutorizacao.ValidarData(data, ano, new CatalogoCompromissos(ctx).MesesBloqueados(data.Year), hoje));
            erros.AddRange(RegrasAutorizacao.RDFPosteriores(estadosCompromissos, data));
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaAutorizacao>.Falha(erros.ToArray());
            // The mismatch check applies only when the lot takes the catalogue's next free number
            // and the client sent a positive number. For example, if 41 was validated but another
            // write has since taken it and the next number is now 42, the result is NumeroMudou
            // with 42.
            int numero = catalogo.ProximoNumeroAutorizacao();
            int numeroLote = RegrasAutorizacao.NumeroDoLote(estadosCompromissos, numero);
            // Um número novo diferente do que foi validado: pede-se nova validação
            if (numeroLote == numero && pedido.NumeroAutorizacao.HasValue && pedido.NumeroAutorizacao.Value > 0 && pedido.NumeroAutorizacao.Value != numeroLote)
                return ResultadoOperacao<PreviaAutorizacao>.Falha(string.Format(NumeroMudou, numeroLote));
            // The funds check receives the catalogue's Saldo method and the context year. Its
            // result feeds both the warnings and the log that is written after saving.
            List<SemFundosVoz> semFundos = RegrasAutorizacao.SemFundos(estadosCompromissos, catalogo.Saldo, ctx.Ano);
            List<string> avisos = AvisosFundos(semFundos);
            // Commitments that already have an authorization number get a warning that they keep
            // it.
            foreach (EstadoPagamentoVoz e in estadosCompromissos.Where(x => x.NumeroAutorizacao > 0))
                avisos.Add(string.Format(MantemNumero, e.NumeroRDF, e.NumeroAutorizacao));
            PreviaAutorizacao previa = new PreviaAutorizacao
            {
                Data = RegrasRN.DataVoz(data),
                NumeroAutorizacao = numeroLote,
                Compromissos = estadosCompromissos.Select(ParaVoz).ToList()
            };
            // The total is the sum of TotalComIva over the states, rounded to 2 decimals.
            previa.Total = UtilService.Arredonda(estadosCompromissos.Sum(x => x.TotalComIva), 2);
            previa.SemFundos = semFundos;
            // O lote da gravação: os compromissos dos estados validados
            HashSet<int> ids = new HashSet<int>(estadosCompromissos.Select(x => x.IdCompromisso));
            lote = compromissos.Where(e => ids.Contains(e.PK_Encargo)).ToList();
            estados = estadosCompromissos;
            return ResultadoOperacao<PreviaAutorizacao>.Ok(previa, avisos);
        }

        /// Ditos com algo que os define: um número em branco ou zero não define nada
        private static bool TemAlgo(PedidoCompromissoPagamento c)
        {
            // Null items are dropped. {NumeroRDF = 0, NumeroCompromisso = 12} is kept, because one
            // positive number is enough.
            return c != null && (Positivo(c.IdCompromisso) || Positivo(c.NumeroRDF) || Positivo(c.NumeroCompromisso));
        }

        private static bool Positivo(int? n)
        {
            return n.HasValue && n.Value > 0;
        }

        /// Quantos compromissos distintos estão ditos (o mesmo número dito duas vezes conta uma)
        public static int Distintos(List<PedidoCompromissoPagamento> itens)
        {
            // The key takes the id first, then the RDF, then the commitment number. The prefix
            // keeps id 5 and RDF 5 as different keys.
            return itens.Where(TemAlgo)
                .Select(c => Positivo(c.IdCompromisso) ? "I" + c.IdCompromisso.Value
                    : (Positivo(c.NumeroRDF) ? "R" + c.NumeroRDF.Value : "C" + c.NumeroCompromisso.Value))
                .Distinct().Count();
        }

        /// Resolve um compromisso: o id confere-se (escola, ano, o mesmo RDF, o que foi validado); o RDF ou o número do compromisso procuram-se no catálogo, dentro do fornecedor quando houver um
        private static DTOEncargo Ler(ContextoOperacao ctx, CatalogoPagamentos catalogo, PedidoCompromissoPagamento c, string fornecedor, List<string> erros)
        {
            // An id is checked against the record (it must exist and belong to the same school and
            // year), then against the DTO (not annulled, and the same RDF if one was said).
            // Finally it must match the values the preview showed. The supplier filter is not
            // applied on this path.
            if (Positivo(c.IdCompromisso))
            {
                int id = c.IdCompromisso.Value;
                M_Encargo rec = new M_Encargo(id);
                if (rec.IsNew || rec.FK_Escola != ctx.IdEscola || rec.AnoEconomico != ctx.Ano)
                {
                    erros.Add(CompromissoMudou);
                    return null;
                }
                DTOEncargo e = new EncargosService().GetEncargo(id);
                if (e == null || CatalogoRDF.AnuladoNaBase(e) || (Positivo(c.NumeroRDF) && e.Numero_RDF != c.NumeroRDF.Value))
                {
                    erros.Add(CompromissoMudou);
                    return null;
                }
                // O compromisso tem de conferir com o que foi validado
                if (!RegrasAutorizacao.ConfereComPrevia(e.Numero_Compromisso, e.Valor_TotalComIva, c))
                {
                    erros.Add(string.Format(CompromissoMudouEntretanto, e.Numero_Compromisso));
                    return null;
                }
                return e;
            }
            // The RDF wins when both numbers are present. TemAlgo guarantees that
            // NumeroCompromisso is positive in the last branch.
            if (Positivo(c.NumeroRDF))
                return catalogo.PorRDF(c.NumeroRDF.Value, erros, fornecedor);
            return catalogo.PorCompromissoComRDF(c.NumeroCompromisso.Value, erros, fornecedor);
        }

        /// A recusa de um compromisso do lote, com o número do compromisso ou do RDF a que se refere
        public static string RecusaNoLote(EstadoPagamentoVoz e)
        {
            // The known texts from Recusa are compared literally and prefixed with the commitment
            // or RDF they concern. Any other text is returned as it is.
            string erro = RegrasAutorizacao.Recusa(e);
            if (erro == null)
                return null;
            if (erro == "Ainda não existe Nº de RDF, não é possivel Autorizar")
                return "Compromisso " + e.NumeroCompromisso + ": " + erro;
            // If MensagemJaPago returns null, the RDF-prefixed generic text is used instead.
            if (erro == "Documento já Pago, não é possivel alterar a Data de Autorização")
                return RegrasAutorizacao.MensagemJaPago(e.NumeroRDF, e.NumeroDocumentoPagamento, e.DataPagamento) ?? "RDF " + e.NumeroRDF + ": " + erro;
            if (erro == "Este compromisso é de transição. Não é possivel fazer autorização de pagamento")
                return "RDF " + e.NumeroRDF + ": " + erro;
            return erro;
        }

        /// Um aviso por despesa sem fundos
        public static List<string> AvisosFundos(IEnumerable<SemFundosVoz> semFundos)
        {
            // Produces one warning for each combination of FF, activity, expense and balance,
            // listing its distinct RDFs. A null input gives an empty list.
            return (semFundos ?? Enumerable.Empty<SemFundosVoz>())
                .GroupBy(s => new { s.FF, s.Atividade, s.ValorDespesa, s.Saldo })
                .Select(g =>
                {
                    List<int> rdfs = g.Select(s => s.NumeroRDF).Distinct().ToList();
                    // The expense and the balance are formatted by ValidadorOrcamento.Euros.
                    string aviso = string.Format(AvisoSemFundos, ListaRDF(rdfs),
                        ValidadorOrcamento.Euros(g.Key.ValorDespesa), ValidadorOrcamento.Euros(g.Key.Saldo));
                    // Vários RDF: o texto passa ao plural
                    return rdfs.Count > 1 ? aviso.Replace("para o RDF ", "para os RDF ") : aviso;
                }).ToList();
        }

        /// A lista dos RDF no aviso: «1, 2 e 3» (um só fica como é)
        public static string ListaRDF(IList<int> rdfs)
        {
            // [] gives "", [7] gives "7", and [1, 2, 3] gives "1, 2 e 3".
            if (rdfs.Count <= 1)
                return rdfs.Count == 1 ? rdfs[0].ToString() : "";
            return string.Join(", ", rdfs.Take(rdfs.Count - 1)) + " e " + rdfs[rdfs.Count - 1];
        }

        /// <summary>
        /// A commitment without an RDF date keeps DataRDF null.
        /// </summary>
        private static CompromissoAutorizacaoVoz ParaVoz(EstadoPagamentoVoz e)
        {
            return new CompromissoAutorizacaoVoz
            {
                IdCompromisso = e.IdCompromisso,
                NumeroCompromisso = e.NumeroCompromisso,
                NumeroRDF = e.NumeroRDF,
                DataRDF = e.DataRDF.HasValue ? RegrasRN.DataVoz(e.DataRDF.Value) : null,
                Fornecedor = e.Fornecedor,
                TotalComIva = e.TotalComIva
            };
        }

        /// Resolve o fornecedor entre os que têm RDF por autorizar
        private static FornecedorRN ResolverFornecedor(ContextoOperacao ctx, CatalogoPagamentos catalogo, string texto, out string erro)
        {
            // The candidate set is built only when Resolver calls for it, from every pending RDF
            // found by PorAutorizar(0).
            return ResolucaoFornecedor.Resolver(ctx, texto, () =>
                new HashSet<int>(catalogo.PorAutorizar(0).Select(x => x.IdFornecedor)), "RDF por autorizar", out erro);
        }

        /// Junta as partes para serem ditas («2», «1 e 2», «1, 2 e 3»)
        public static string Juntar(List<string> partes)
        {
            // Applies the same joining rule as ListaRDF to strings, and returns "" for null or an
            // empty list.
            if (partes == null || partes.Count == 0)
                return "";
            if (partes.Count == 1)
                return partes[0];
            return string.Join(", ", partes.Take(partes.Count - 1)) + " e " + partes[partes.Count - 1];
        }

        // --------------------------------------------------------------
        // Gravar no banco
        // --------------------------------------------------------------

        private static readonly object Gravacao = new object();

        /// Grava a data de autorização nos compromissos todos de uma vez e relê cada um para confirmar que ficou autorizado nessa data
        private static ResultadoOperacao<AutorizacaoGravada> GravarLote(ContextoOperacao ctx, PreviaAutorizacao p, List<DTOEncargo> lote, List<EstadoPagamentoVoz> estados, List<string> avisos)
        {
            // Relies on the preview date being in yyyy-MM-dd form, as DataVoz produces it. This
            // parse is outside the try.
            DateTime data = DateTime.ParseExact(p.Data, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // An exception from the bulk update is only traced. Whether each commitment was
            // authorized is decided by rereading it below.
            try
            {
                EncargosService envolve = new EncargosService();
                envolve.UpdateDataAutorizacaoPagamento(ctx.IdEscola, RegrasRN.DataEcra(data), lote, ctx.Ano, ctx.LogIP);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Acessibilidade: autorização de pagamento nº " + p.NumeroAutorizacao + ": " + ex);
            }
            AutorizacaoGravada gravada = new AutorizacaoGravada { NumeroAutorizacao = p.NumeroAutorizacao, Data = p.Data };
            // Keeps the numbers read back from commitments that had no number before this write.
            List<int> tidos = new List<int>();   // os números de autorização que ficaram gravados
            foreach (CompromissoAutorizacaoVoz c in p.Compromissos)
            {
                try
                {
                    M_Encargo rec = new M_Encargo(c.IdCompromisso);
                    // A commitment counts as authorized only if its record exists and holds
                    // exactly the requested authorization date; any other commitment is left out
                    // of gravada.
                    if (rec.IsNew || !rec.DataAutorizacaoPagamHasValue || rec.DataAutorizacaoPagam.Date != data)
                        continue;
                    gravada.Compromissos.Add(new CompromissoAutorizacaoVoz
                    {
                        NumeroRDF = c.NumeroRDF,
                        NumeroCompromisso = c.NumeroCompromisso
                    });
                    // Commitments that already had a number are excluded, so the number returned
                    // is the one newly assigned and not one that was kept.
                    EstadoPagamentoVoz estado = estados.FirstOrDefault(x => x.IdCompromisso == c.IdCompromisso);
                    if (estado != null && estado.NumeroAutorizacao == 0 && rec.NumAutorizacao > 0)
                        tidos.Add(rec.NumAutorizacao);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Acessibilidade: releitura do compromisso " + c.IdCompromisso + " depois da autorização de pagamento: " + ex);
                }
            }
            // O número devolvido é o que ficou gravado
            if (tidos.Count > 0)
                gravada.NumeroAutorizacao = tidos[0];
            // As autorizações dadas sem saldo ficam no registo de log
            List<SemFundosVoz> semFundos = RegrasAutorizacao.SemFundosAutorizados(p.SemFundos,
                gravada.Compromissos.Select(c => c.NumeroRDF).ToList());
            // Only RDFs confirmed on reread are logged as authorized without funds. A logging
            // failure is traced and does not change the result.
            if (semFundos.Count > 0)
            {
                try
                {
                    UtilService util = new UtilService();
                    util.SaveRegistoLOG(ctx.Ano, TipoLogSemSaldo,
                        RegrasAutorizacao.LinhasLog(semFundos), null, ctx.LogIP);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Acessibilidade: log " + TipoLogSemSaldo + " da autorização nº "
                        + gravada.NumeroAutorizacao + ": " + ex);
                }
            }
            // With 5 commitments and 5 confirmed, the result is Ok. With 0 confirmed it is
            // NadaGravado. With RDF 12 and 15 confirmed it is a partial failure with "Ficaram
            // autorizados os RDF 12 e 15; …".
            if (gravada.Compromissos.Count == p.Compromissos.Count)
                return ResultadoOperacao<AutorizacaoGravada>.Ok(gravada, avisos);
            if (gravada.Compromissos.Count == 0)
                return ResultadoOperacao<AutorizacaoGravada>.Falha(NadaGravado);
            // Gravação parcial: os RDF que ficaram autorizados são devolvidos com a falha
            gravada.Falhou = FalhaParcial(gravada.Compromissos.Select(c => c.NumeroRDF).ToList());
            // The result is built directly so it carries Dados together with the failure, which is
            // what GuardarNaIdempotencia checks.
            return new ResultadoOperacao<AutorizacaoGravada> { Sucesso = false, Dados = gravada, Erros = new List<string> { gravada.Falhou }, Avisos = avisos };
        }

        /// O texto da gravação parcial com os RDF que ficaram autorizados
        public static string FalhaParcial(List<int> rdfs)
        {
            // Numbers are formatted with the invariant culture. A single RDF uses the singular
            // sentence.
            List<string> getharNúmeros = rdfs.Select(n => n.ToString(CultureInfo.InvariantCulture)).ToList();
            return (getharNúmeros.Count == 1 ? "Ficou autorizado o RDF " : "Ficaram autorizados os RDF ") + Juntar(getharNúmeros) + "; veja os restantes no ecrã.";
        }
    }

    /// O resultado da gravação de uma autorização de pagamento
    public class AutorizacaoGravada
    {
        /// <summary>
        /// Starts as the preview's number and is replaced by the first number read back, if any was
        /// read.
        /// </summary>
        public int NumeroAutorizacao { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// Null unless the save was partial.
        /// </summary>
        public string Falhou { get; set; }
        /// <summary>
        /// Starts empty and holds only the confirmed commitments, with just their RDF and
        /// commitment numbers.
        /// </summary>
        public List<CompromissoAutorizacaoVoz> Compromissos { get; set; } = new List<CompromissoAutorizacaoVoz>();
    }
}
