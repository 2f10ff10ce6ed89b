/*
 * Serves the voice interface for needs requests (RN): looking up suppliers and their products,
 * reading one RN by number, paging RNs by approval stage, and validating and saving a new RN.
 * Every query first goes through Ver, which rejects fiscal years before 2022 and checks view
 * permission on the RN menu. Failures come back as a failed ResultadoOperacao that carries
 * user-facing messages, not as exceptions. Validar and Gravar share Preparar, which checks the
 * request and builds a PreviaRN. Gravar then turns that preview into a DTO and line list and hands
 * them to GravacaoRN, along with any accounting entries Preparar built. Each call creates its own
 * catalogue from the context, so no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    public class RNAcessService
    {
        /// <summary>
        /// Menu group and name that PermissoesMenuVoz checks, for both the view and the create
        /// action.
        /// </summary>
        public const string GrupoMenu = "Movimentos";
        public const string NomeMenu = "RN/Cabimento";

        private const string SemPermissaoVer = "Sem permissão para consultar as relações de necessidades.";
        private const string SemPermissaoCriar = "Sem permissão para criar relações de necessidades.";
        private const string SemPermissaoASE = "Não tem permissões para criar relação de necessidades da contabilidade.";
        /// <summary>
        /// Public so callers can recognise it; Preparar adds it as the last error whenever any line
        /// lacks available budget.
        /// </summary>
        public const string SemFaltaDeOrcamento = "Não pode assumir cabimentos sem que exista disponibilidade orçamental.";

        /// <summary>
        /// An empty supplier list still succeeds, unlike Produtos below.
        /// </summary>
        public ResultadoOperacao<List<FornecedorRN>> Fornecedores(ContextoOperacao ctx, string texto)
        {
            var erro = Ver(ctx);
            if (erro != null) return ResultadoOperacao<List<FornecedorRN>>.Falha(erro);
            return ResultadoOperacao<List<FornecedorRN>>.Ok(new CatalogoRN(ctx).Fornecedores(texto));
        }

        public ResultadoOperacao<List<ProdutoRN>> Produtos(ContextoOperacao ctx, int idFornecedor)
        {
            var erro = Ver(ctx);
            if (erro != null) return ResultadoOperacao<List<ProdutoRN>>.Falha(erro);
            var lista = new CatalogoRN(ctx).Produtos(idFornecedor);
            // No products counts as a failure, so the user hears a reason instead of getting an
            // empty list.
            if (lista.Count == 0) return ResultadoOperacao<List<ProdutoRN>>.Falha("O fornecedor não tem produtos com rubricas ativas neste ano.");
            return ResultadoOperacao<List<ProdutoRN>>.Ok(lista);
        }

        public ResultadoOperacao<RNResumo> Obter(ContextoOperacao ctx, int numero)
        {
            var erro = Ver(ctx);
            if (erro != null) return ResultadoOperacao<RNResumo>.Falha(erro);
            var catalogo = new CatalogoRN(ctx);
            DTORelacaoNecessidades rn;
            List<DALDTOs.DTOContratacaoPublica.LinhasContratoValoresRN> valores;
            // RN fills both out values only when the number exists; otherwise the result is a
            // not-found message.
            if (!catalogo.RN(numero, out rn, out valores)) return ResultadoOperacao<RNResumo>.Falha(NaoExiste(numero));
            return ResultadoOperacao<RNResumo>.Ok(catalogo.Resumo(rn, valores));
        }

        public ResultadoOperacao<PaginaRNEstado> PorEstado(ContextoOperacao ctx, string estado, int pagina)
        {
            var erro = Ver(ctx);
            if (erro != null) return ResultadoOperacao<PaginaRNEstado>.Falha(erro);
            // Ler returns null for any phrase it doesn't recognise, and the user is then told
            // which two stages are accepted.
            var tipo = RegrasRNPorEstado.Ler(estado);
            if (!tipo.HasValue) return ResultadoOperacao<PaginaRNEstado>.Falha("Diga por cabimentar ou por autorizar.");
            var catalogo = new CatalogoRNPorEstado(ctx);
            // All RNs are loaded and filtered in memory before paging, and suppliers are filled in
            // only for the items on the requested page.
            var paginaEstado = RegrasRNPorEstado.Pagina(RegrasRNPorEstado.Filtrar(catalogo.Todas(), tipo.Value), pagina);
            catalogo.PreencherFornecedores(paginaEstado.Itens);
            return ResultadoOperacao<PaginaRNEstado>.Ok(paginaEstado);
        }

        public static string NaoExiste(int numero)
        {
            return "Não encontrei a RN nº " + numero + " neste ano económico.";
        }

        /// <summary>
        /// Runs the full check and builds a preview without saving; the accounting entries Preparar
        /// builds are discarded.
        /// </summary>
        public ResultadoOperacao<PreviaRN> Validar(ContextoOperacao ctx, PedidoRN pedido)
        {
            List<DTOLancamentoContaPOC> lancamentos;
            return Preparar(ctx, pedido, new CatalogoRN(ctx), out lancamentos);
        }

        public ResultadoOperacao<RNGravada> Gravar(ContextoOperacao ctx, PedidoRN pedido)
        {
            // && binds tighter than ||, so this asks for a positive RN number and, unless the
            // state reads as SemCabimento, a positive commitment number. This way the numbers
            // Preparar would otherwise assign itself are the ones shown at validation. A state
            // that doesn't parse also needs a commitment number here. A null pedido skips this and
            // fails in Preparar.
            if (pedido != null && (pedido.Numero == null || pedido.Numero.Value <= 0
                || RegrasRN.Ler(pedido.Estado) != EstadoRN.SemCabimento && (pedido.NumeroCabimento == null || pedido.NumeroCabimento.Value <= 0)))
                return ResultadoOperacao<RNGravada>.Falha("Valide a RN antes de gravar.");

            var catalogo = new CatalogoRN(ctx);
            List<DTOLancamentoContaPOC> lancamentos;
            var previa = Preparar(ctx, pedido, catalogo, out lancamentos);
            // Every check runs again against current data at save time, and warnings from the
            // preview are passed on to the saved result.
            if (!previa.Sucesso) return ResultadoOperacao<RNGravada>.Falha(previa.Erros.ToArray());

            var rn = previa.Dados;
            // Preview dates are yyyy-MM-dd and Ecra converts them for the DTO; the number goes in
            // both as an int and as an invariant-culture string, and null observations become "".
            var dto = new DTORelacaoNecessidades(
                0,
                rn.Numero,
                rn.Numero.ToString(CultureInfo.InvariantCulture),
                Ecra(rn.Data),
                rn.IdRequisitante,
                rn.Requisitante,
                (pedido.Observacoes ?? "").Trim(),
                "",
                "",
                Ecra(rn.DataCabimento),
                "",
                Ecra(rn.DataAutorizacao),
                "",
                "",
                "",
                false,
                0d,
                false,
                0,
                "",
                0,
                (List<DTOFolio>)null,
                rn.NumeroCabimento,
                (InovarServices.DALDTOsSASE.DTORelacaoNecessidades)null,
                false,
                RegrasRN.Medida);

            // Each preview line becomes a DTO through the same ParaDto mapping that Preparar used
            // to build the accounting entries.
            var linhas = rn.Linhas.Select(l => new DALDTOs.DTOContratacaoPublica.LinhasContratoValoresRN(0, false, catalogo.ParaDto(l))).ToList();
            // lancamentos is empty unless the RN is authorised, because only that branch of
            // Preparar fills it.
            var idRN = new GravacaoRN(ctx).Gravar(dto, linhas, lancamentos);
            return ResultadoOperacao<RNGravada>.Ok(new RNGravada
            {
                IdRN = idRN,
                Numero = rn.Numero,
                NumeroCabimento = rn.NumeroCabimento,
                Estado = rn.Estado
            }, previa.Avisos);
        }

        /// <summary>
        /// An Inovar user, or a user with the AUTOCAB access type, counts as able to commit budget
        /// themselves; RegrasRN.Opcoes receives this flag.
        /// </summary>
        public static bool Autocab(ContextoOperacao ctx)
        {
            return ctx.UtilizadorInovar || UtilizadoresService.TemAcessoTipoMenu(ctx.IdUtilizador, TipoAcesso.AUTOCAB);
        }

        /// <summary>
        /// Returns null when the state is allowed; otherwise returns a message naming the refused
        /// state and every allowed one.
        /// </summary>
        public static string NegarEstado(EstadoRN estado, List<EstadoRN> opcoes)
        {
            if (!opcoes.Contains(estado)) return "Não pode deixar a RN " + RegrasRN.Nome(estado) + ". Pode escolher: " + string.Join(", ", opcoes.Select(RegrasRN.Nome)) + ".";
            return null;
        }

        private ResultadoOperacao<PreviaRN> Preparar(ContextoOperacao ctx, PedidoRN pedido, CatalogoRN catalogo, out List<DTOLancamentoContaPOC> lancamentos)
        {
            // Set before any return so the out value is always defined; it stays empty except for
            // authorised RNs.
            lancamentos = new List<DTOLancamentoContaPOC>();
            if (pedido == null) return ResultadoOperacao<PreviaRN>.Falha("Pedido vazio.");
            if (ctx.Ano < RegrasRN.AnoMinimo) return ResultadoOperacao<PreviaRN>.Falha(RegrasRN.AntesDe2022);

            // Create permission is checked first, and an ASE profile is refused afterwards even
            // when that permission is granted.
            var erroPermissao = PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Criar, SemPermissaoCriar, true);
            if (erroPermissao != null) return ResultadoOperacao<PreviaRN>.Falha(erroPermissao);
            if (RegrasRN.PerfilASE(ctx.Perfis, ctx.UtilizadorInovar)) return ResultadoOperacao<PreviaRN>.Falha(SemPermissaoASE);

            var estado = RegrasRN.Ler(pedido.Estado);
            // Parcial is a known state but can't be chosen when creating an RN.
            if (!estado.HasValue || estado.Value == EstadoRN.Parcial) return ResultadoOperacao<PreviaRN>.Falha("Diga se a RN fica sem cabimento, só cabimentada, ou cabimentada e autorizada.");
            var opcoes = RegrasRN.Opcoes(ctx.Perfis, ctx.UtilizadorInovar, Autocab(ctx)); var erroEstado = NegarEstado(estado.Value, opcoes);
            if (erroEstado != null) return ResultadoOperacao<PreviaRN>.Falha(erroEstado);

            if (pedido.IdFornecedor <= 0) return ResultadoOperacao<PreviaRN>.Falha("Indique o fornecedor.");
            if (pedido.Linhas == null || pedido.Linhas.Count == 0) return ResultadoOperacao<PreviaRN>.Falha("Não existem produtos para a Relação de Necessidades");

            // From here on, errors are collected rather than returned one at a time, so the user
            // hears every problem together; they are checked after the lines are resolved.
            var erros = new List<string>();
            var service = new RelacaoNecessidadesService();
            var anoCorreto = UtilService.GetAnoCivilCorreto(ctx.Ano);
            var meses = new UtilService().GetListaMesesBloqueado(ctx.IdEscola, ctx.Ano) ?? new List<int>();
            var ultimoNumero = service.GetUltimoNumeroRelacao(ctx.Ano);

            // A missing number defaults to the last one plus one (last 41 gives 42); a number
            // already used in the year adds an error.
            var numero = pedido.Numero ?? ultimoNumero + 1;
            if (numero <= 0) erros.Add("Número de Relação inválida.");
            else if (service.CheckNumeroRelacaoNecessidadesJaExiste(0, numero, ctx.Ano)) erros.Add(RegrasRN.NumeroOcupado(numero, ultimoNumero));

            // A missing date defaults to the last valid RN date for the school and year.
            var data = ValidadorOrcamento.LerData(pedido.Data, service.GetUltimaDataValidaParaRN(ctx.IdEscola, ctx.Ano).Date);
            if (!data.HasValue) erros.Add("Data da Relação inválida");
            else erros.AddRange(RegrasRN.ValidarData("Data da Relação", data.Value, anoCorreto, meses));

            int idRequisitante;
            string requisitante;
            ResolverRequisitante(ctx, pedido, erros, out idRequisitante, out requisitante);

            // True for both Cabimentada and Autorizada.
            var cabimentada = estado.Value != EstadoRN.SemCabimento;
            DateTime? dataCab = null;
            DateTime? dataAut = null;
            if (estado.Value == EstadoRN.Cabimentada)
            {
                dataCab = ValidadorOrcamento.LerData(pedido.DataEstado, RegrasRN.DataCabimentoPorDefeito(DateTime.Today, anoCorreto));
                if (!dataCab.HasValue) erros.Add("Data de Cabimento inválida");
                else erros.AddRange(RegrasRN.ValidarData("Data de Cabimento", dataCab.Value, anoCorreto, meses));
            }
            else if (estado.Value == EstadoRN.Autorizada)
            {
                // For an authorised RN, DataEstado is the authorisation date, which defaults to
                // the RN date or to today when that date is invalid; the commitment date comes
                // from DataCabimento instead.
                dataAut = ValidadorOrcamento.LerData(pedido.DataEstado, data ?? DateTime.Today);
                if (!dataAut.HasValue) erros.Add("Data de Autorização inválida");
                else erros.AddRange(RegrasRN.ValidarData("Data de Autorização", dataAut.Value, anoCorreto, meses));
                dataCab = ValidadorOrcamento.LerData(pedido.DataCabimento, RegrasRN.DataCabimentoPorDefeito(DateTime.Today, anoCorreto));
                if (!dataCab.HasValue) erros.Add("Data de Cabimento inválida");
                else erros.AddRange(RegrasRN.ValidarData("Data de Cabimento", dataCab.Value, anoCorreto, meses));
            }

            var linhas = new List<LinhaRNVoz>();
            foreach (var p in pedido.Linhas)
            {
                // Resolver adds its own errors and returns null for a line it can't use, so the RN
                // fails at the error check below.
                var linha = catalogo.Resolver(pedido.IdFornecedor, p, cabimentada, erros);
                if (linha == null) continue;
                // A zero-total line is never marked as committed or authorised, whatever the RN
                // state.
                linha.Cabimentada = cabimentada && linha.Total != 0;
                linha.Autorizada = estado.Value == EstadoRN.Autorizada && linha.Total != 0;
                linhas.Add(linha);
            }
            if (erros.Count > 0) return ResultadoOperacao<PreviaRN>.Falha(erros.ToArray());

            var avisos = new List<string>();
            var numeroCabimento = 0;
            var fixo = false;
            // The commitment number comes from the request if it is positive, otherwise from the
            // supplier's fixed number, otherwise from the year's last number plus one. A number
            // already in use only warns, because a supplier's fixed number is meant to repeat.
            if (cabimentada)
            {
                if (pedido.NumeroCabimento != null && pedido.NumeroCabimento.Value > 0) numeroCabimento = pedido.NumeroCabimento.Value;
                else
                {
                    var cabimentoFixo = new FornecedorService().GetNumCabimentoCompromisso(pedido.IdFornecedor, false);
                    fixo = cabimentoFixo != null && cabimentoFixo.PK_FornecedorCabComp > 0 && cabimentoFixo.NumCab > 0;
                    numeroCabimento = fixo ? cabimentoFixo.NumCab : service.GetUltimoNumeroCabimento(ctx.Ano) + 1;
                }
                if (service.CheckNumeroCabimentoJaExiste(ctx.Ano, 0, 0, numeroCabimento))
                    avisos.Add(fixo
                        ? "O Cabimento nº " + numeroCabimento + " é o número fixo do fornecedor e já é usado noutra RN."
                        : "Já existe o Cabimento nº " + numeroCabimento + " (o último usado foi o " + service.GetUltimoNumeroCabimento(ctx.Ano) + ").");
            }

            // data.Value can't be null here, because an invalid date added an error and returned
            // earlier.
            var previa = new PreviaRN
            {
                Numero = numero,
                Data = RegrasRN.DataVoz(data.Value),
                IdRequisitante = idRequisitante,
                Requisitante = requisitante,
                Estado = RegrasRN.Codigo(estado.Value),
                NumeroCabimento = numeroCabimento,
                DataCabimento = dataCab.HasValue ? RegrasRN.DataVoz(dataCab.Value) : "",
                DataAutorizacao = dataAut.HasValue ? RegrasRN.DataVoz(dataAut.Value) : "",
                Linhas = linhas,
                Total = UtilService.Arredonda(linhas.Sum(l => l.Total), 2),
                OpcoesEstado = opcoes.Select(RegrasRN.Codigo).ToList()
            };

            if (cabimentada)
            {
                // Shortfalls compare line totals with the catalogue's available budget. The
                // failure still carries the preview as Dados, so the caller can present it with
                // the shortfall messages.
                previa.Faltas = RegrasRN.Faltas(linhas, catalogo.Disponivel);
                if (previa.Faltas.Count > 0)
                {
                    catalogo.CompletarTipos(previa.Faltas);
                    var faltas = previa.Faltas.Select(RegrasRN.Mensagem).ToList();
                    faltas.Add(SemFaltaDeOrcamento);
                    return new ResultadoOperacao<PreviaRN> { Sucesso = false, Erros = faltas, Dados = previa, Avisos = avisos };
                }
            }

            // The entries are built for RN id 0 on the authorisation date and checked against the
            // total of the authorised lines. These are the entries Gravar saves.
            if (estado.Value == EstadoRN.Autorizada)
            {
                var gravacao = new GravacaoRN(ctx);
                lancamentos = gravacao.CriarLancamentos(0, numero, dataAut.Value, linhas.Select(catalogo.ParaDto).ToList());
                var errosContabilidade = gravacao.ValidarLancamentos(lancamentos, linhas.Where(l => l.Autorizada).Sum(l => l.Total));
                if (errosContabilidade.Count > 0) return ResultadoOperacao<PreviaRN>.Falha(errosContabilidade.ToArray());
            }

            return ResultadoOperacao<PreviaRN>.Ok(previa, avisos);
        }

        /// <summary>
        /// Matches the spoken id or name against the school's active requesters, falling back to
        /// the one linked to the current user. If none is found, the prompt goes into erros and the
        /// outputs stay 0 and "".
        /// </summary>
        private static void ResolverRequisitante(ContextoOperacao ctx, PedidoRN pedido, List<string> erros, out int id, out string nome)
        {
            id = 0;
            nome = "";
            var ativos = RequisitantesVoz.Ativos(ctx.IdEscola);
            var requisitante = RequisitantesVoz.Resolver(ativos, pedido.IdRequisitante, pedido.Requisitante, () =>
            {
                var doUtilizador = new RequisitantesService().GetPKRequisitantePeloUtilizador(ctx.IdUtilizador);
                return ativos.FirstOrDefault(r => r.PK_Requisitante == doUtilizador);
            }, "", "Indique o requisitante:", erros);
            if (requisitante == null) return;
            id = requisitante.PK_Requisitante;
            nome = (requisitante.Nome_Requisitante ?? "").Trim();
        }

        private static string Ecra(string dataVoz)
        {
            // Expects yyyy-MM-dd, since ParseExact throws on any other format; blank input gives
            // "".
            return string.IsNullOrWhiteSpace(dataVoz) ? "" : RegrasRN.DataEcra(DateTime.ParseExact(dataVoz, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns null when viewing is allowed, otherwise the message to read to the user.
        /// </summary>
        private static string Ver(ContextoOperacao ctx)
        {
            if (ctx.Ano < RegrasRN.AnoMinimo) return RegrasRN.AntesDe2022;
            return PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Ver, SemPermissaoVer, false);
        }
    }
}
