/*
 * Turns a spoken request to commit or authorise a needs relation into a checked preview and, on
 * saving, a write. Validar and Gravar both run Preparar. Preparar checks the year, menu
 * permission, the requested state, role options, voice eligibility, requester, dates against
 * locked months and budget. It then flags the relation's lines in memory and fills in dates and
 * the commitment number. Ledger entries are built only when authorising.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.DALDTOs.DTOContratacaoPublica;
using InovarMais.Core.Cabimentos;

namespace ContabilidadeDAL.Acessibilidade
{
    // Cabimenta ou autoriza a RN que a voz aponta.
    public class RNEstadoAcessService
    {
        private const string SemPermissaoAlterar = "Sem permissão para alterar relações de necessidades.";

        private const string SemFaltaDeOrcamento = "Não pode assumir cabimentos sem que exista disponibilidade orçamental.";

        /// <summary>
        /// Preview only: the out values Preparar fills are discarded, so nothing reaches
        /// GravacaoRN.
        /// </summary>
        public ResultadoOperacao<PreviaEstadoRN> Validar(ContextoOperacao ctx, PedidoEstadoRN pedido)
        {
            DTORelacaoNecessidades a; List<LinhasContratoValoresRN> b; List<DTOLancamentoContaPOC> c;
            return Preparar(ctx, pedido, new CatalogoRN(ctx), out a, out b, out c);
        }

        /// <summary>
        /// Runs every check again with a fresh CatalogoRN, so a save never depends on an earlier
        /// Validar. On failure only the errors are passed on, not the preview.
        /// </summary>
        public ResultadoOperacao<RNGravada> Gravar(ContextoOperacao ctx, PedidoEstadoRN pedido)
        {
            DTORelacaoNecessidades dto; List<LinhasContratoValoresRN> linhas; List<DTOLancamentoContaPOC> lancamentos;
            var preparado = Preparar(ctx, pedido, new CatalogoRN(ctx), out dto, out linhas, out lancamentos);
            if (!preparado.Sucesso) return ResultadoOperacao<RNGravada>.Falha(preparado.Erros.ToArray());

            new GravacaoRN(ctx).Gravar(dto, linhas, lancamentos);
            return ResultadoOperacao<RNGravada>.Ok(new RNGravada
            {
                IdRN = dto.PK_RelacaoNecessidades,
                Numero = dto.Numero_Relacao,
                NumeroCabimento = dto.NumeroCabimento,
                Estado = preparado.Dados.EstadoDepois
            }, preparado.Avisos);
        }

        /// <summary>
        /// The outs are set first, so every early failure leaves dto null and both lists empty.
        /// Flags, dates and the commitment number change only on the loaded objects; Gravar is what
        /// persists them.
        /// </summary>
        private ResultadoOperacao<PreviaEstadoRN> Preparar(ContextoOperacao ctx, PedidoEstadoRN pedido, CatalogoRN catalogo,
            out DTORelacaoNecessidades dto, out List<LinhasContratoValoresRN> linhas, out List<DTOLancamentoContaPOC> lancamentos)
        {
            dto = null; linhas = new List<LinhasContratoValoresRN>(); lancamentos = new List<DTOLancamentoContaPOC>();

            if (pedido == null) return ResultadoOperacao<PreviaEstadoRN>.Falha("Pedido vazio.");
            if (ctx.Ano < RegrasRN.AnoMinimo) return ResultadoOperacao<PreviaEstadoRN>.Falha(RegrasRN.AntesDe2022);

            var semPermissao = PermissoesMenuVoz.Verificar(ctx, "Movimentos", "RN/Cabimento", AcaoMenu.Gravar, SemPermissaoAlterar, true);
            if (semPermissao != null) return ResultadoOperacao<PreviaEstadoRN>.Falha(semPermissao);

            var pedidoEstado = RegrasRN.Ler(pedido.Estado);
            // Only the two target states are accepted; a null, SemCabimento or Parcial reading
            // asks the user to choose.
            if (pedidoEstado != EstadoRN.Cabimentada && pedidoEstado != EstadoRN.Autorizada)
                return ResultadoOperacao<PreviaEstadoRN>.Falha("Diga se quer cabimentar ou autorizar a RN.");
            var novo = pedidoEstado.Value;
            var opcoes = RegrasRN.Opcoes(ctx.Perfis, ctx.UtilizadorInovar, RNAcessService.Autocab(ctx));
            // The options depend on profiles, the user and the Autocab setting; a non-null result
            // is the refusal message.
            var negado = RNAcessService.NegarEstado(novo, opcoes);
            if (negado != null) return ResultadoOperacao<PreviaEstadoRN>.Falha(negado);

            // A voz diz o número da RN, não o do cabimento.
            if (!catalogo.RN(pedido.Numero, out dto, out linhas))
                return ResultadoOperacao<PreviaEstadoRN>.Falha(RNAcessService.NaoExiste(pedido.Numero));

            var foraDaVoz = catalogo.ForaDaVoz(dto, linhas);
            if (foraDaVoz != "") return ResultadoOperacao<PreviaEstadoRN>.Falha(foraDaVoz);

            if (dto.FK_Requisitante == 0)
                return ResultadoOperacao<PreviaEstadoRN>.Falha("A RN nº " + dto.Numero_Relacao + " não tem requisitante: use o ecrã.");

            // Taken before the flags change below, so EstadoAntes reflects the stored state and
            // EstadoDepois the new one.
            var antes = linhas.Select(i => catalogo.ParaLinha(i.RNValor)).ToList();
            // Lines that need no change for the target state are left untouched. If none need it,
            // the relation is reported as already in that state.
            var aMigrar = linhas.Where(i => RegrasRN.PrecisaMudar(i.RNValor.ValorTotal_ComIva, i.RNValor.Cabimentacao_Aceite, i.RNValor.Autorizacao_Aceite, novo)).ToList();
            if (aMigrar.Count == 0)
                return ResultadoOperacao<PreviaEstadoRN>.Falha("A RN nº " + dto.Numero_Relacao + " já está " + (novo == EstadoRN.Autorizada ? "cabimentada e autorizada." : "cabimentada."));

            var avisos = new List<string>();
            DateTime? dataCab = null, dataAut = null;
            var anoCivil = UtilService.GetAnoCivilCorreto(ctx.Ano);
            var excecoes = new UtilService().GetListaMesesBloqueado(ctx.IdEscola, ctx.Ano) ?? new List<int>();
            if (novo == EstadoRN.Autorizada)
            {
                // When authorising, the relation's own date (Data_Relacao) is what LerData
                // receives as its second argument.
                var cabimento = UtilService.CDateMinha(dto.Data_Relacao).Date;
                dataAut = ValidadorOrcamento.LerData(pedido.Data, cabimento);
                if (dataAut == null) return ResultadoOperacao<PreviaEstadoRN>.Falha("Data de Autorização inválida");
                var erroData = RegrasRN.ValidarData("Data de Autorização", dataAut.Value, anoCivil, excecoes);
                if (erroData.Count > 0) return ResultadoOperacao<PreviaEstadoRN>.Falha(erroData.ToArray());
                // A relation authorised without ever being committed gets a default commitment
                // date, which, unlike a spoken one, is not run through ValidarData.
                if (string.IsNullOrWhiteSpace(dto.Data_Cabimento))
                    dataCab = RegrasRN.DataCabimentoPorDefeito(DateTime.Today, anoCivil);
            }
            else if (!string.IsNullOrWhiteSpace(dto.Data_Cabimento))
            {
                // An existing commitment date is never overwritten; a spoken date is ignored with
                // a warning.
                if (!string.IsNullOrWhiteSpace(pedido.Data))
                    avisos.Add("A RN já tinha a data de cabimento " + RegrasRN.DataEcra(UtilService.CDateMinha(dto.Data_Cabimento)) + "; mantém-se.");
            }
            else
            {
                dataCab = ValidadorOrcamento.LerData(pedido.Data, RegrasRN.DataCabimentoPorDefeito(DateTime.Today, anoCivil));
                if (dataCab == null) return ResultadoOperacao<PreviaEstadoRN>.Falha("Data de Cabimento inválida");
                var erroData = RegrasRN.ValidarData("Data de Cabimento", dataCab.Value, anoCivil, excecoes);
                if (erroData.Count > 0) return ResultadoOperacao<PreviaEstadoRN>.Falha(erroData.ToArray());
            }

            foreach (var linha in aMigrar)
            {
                // Authorising also commits, so both flags end up true on every migrated line.
                linha.RNValor.Cabimentacao_Aceite = true;
                if (novo == EstadoRN.Autorizada) linha.RNValor.Autorizacao_Aceite = true;
            }
            if (dataCab != null && string.IsNullOrWhiteSpace(dto.Data_Cabimento)) dto.Data_Cabimento = RegrasRN.DataEcra(dataCab.Value);
            if (dataAut != null) dto.Data_Autorizacao = RegrasRN.DataEcra(dataAut.Value);
            // A relation without a number takes the year's highest plus one: last 41 gives 42. A
            // Validar preview also does this without saving it.
            if (dto.NumeroCabimento == 0) dto.NumeroCabimento = new RelacaoNecessidadesService().GetUltimoNumeroCabimento(ctx.Ano) + 1;

            var depois = linhas.Select(i => catalogo.ParaLinha(i.RNValor)).ToList();
            // Built after the flags change, so TotalAMudar sums only the migrated lines, rounded
            // to 2 decimals.
            var aAssumir = aMigrar.Select(i => catalogo.ParaLinha(i.RNValor)).ToList();
            var resumo = new PreviaEstadoRN
            {
                IdRN = dto.PK_RelacaoNecessidades,
                Numero = dto.Numero_Relacao,
                EstadoAntes = RegrasRN.Codigo(RegrasRN.EstadoDe(antes)),
                EstadoDepois = RegrasRN.Codigo(RegrasRN.EstadoDe(depois)),
                NumeroCabimento = dto.NumeroCabimento,
                DataCabimento = CatalogoRN.DataVoz(dto.Data_Cabimento),
                DataAutorizacao = CatalogoRN.DataVoz(dto.Data_Autorizacao),
                TotalAMudar = UtilService.Arredonda(aAssumir.Sum(l => l.Total), 2),
                Linhas = depois,
                Faltas = RegrasRN.Faltas(aAssumir, (cab, i) => catalogo.Disponivel(cab, i))
            };

            // A budget shortage fails but, unlike the other failures, still returns the preview so
            // the lines and shortages can be shown. The fixed no-budget message follows the
            // per-shortage messages.
            if (resumo.Faltas.Count > 0)
            {
                catalogo.CompletarTipos(resumo.Faltas);
                var erros = resumo.Faltas.Select(RegrasRN.Mensagem).ToList();
                erros.Add(SemFaltaDeOrcamento);
                return new ResultadoOperacao<PreviaEstadoRN> { Sucesso = false, Erros = erros, Dados = resumo };
            }

            if (novo == EstadoRN.Autorizada)
            {
                var gravacao = new GravacaoRN(ctx);
                // dataAut is set here because the authorisation branch returned on a null date.
                // Entries come from all lines, and are checked against the total of the lines
                // authorised after the change.
                lancamentos = gravacao.CriarLancamentos(dto.PK_RelacaoNecessidades, dto.Numero_Relacao, dataAut.Value, linhas.Select(i => i.RNValor).ToList());
                var errosContabilidade = gravacao.ValidarLancamentos(lancamentos, depois.Where(l => l.Autorizada).Sum(l => l.Total));
                if (errosContabilidade.Count > 0) return ResultadoOperacao<PreviaEstadoRN>.Falha(errosContabilidade.ToArray());
            }

            return ResultadoOperacao<PreviaEstadoRN>.Ok(resumo, avisos);
        }
    }

    /// <summary>
    /// Result of a successful Gravar, with the state code after the change.
    /// </summary>
    public class RNGravada
    {
        public int IdRN { get; set; }
        public int Numero { get; set; }
        public int NumeroCabimento { get; set; }
        public string Estado { get; set; }
    }

    public class RNResumo
    {
        public int IdRN { get; set; }
        public int Numero { get; set; }
        public string Data { get; set; }
        public string Requisitante { get; set; }
        public string Estado { get; set; }
        public int NumeroCabimento { get; set; }
        public string DataCabimento { get; set; }
        public string DataAutorizacao { get; set; }
        public double Total { get; set; }
        public string ForaDaVoz { get; set; }
        public List<LinhaRNVoz> Linhas { get; set; } = new List<LinhaRNVoz>();
    }

    /// <summary>
    /// Preparar accepts only Cabimentada and Autorizada as requested targets.
    /// </summary>
    public enum EstadoRN
    {
        SemCabimento,
        Cabimentada,
        Autorizada,
        // Algumas assumidas e outras não.
        Parcial
    }
}
