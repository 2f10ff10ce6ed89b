/*
 * Handles a voice request to set a budget line's initial amount or its reinforcement. Validar and
 * Gravar both run the same Simular pass, so a preview and a save apply the same checks. Simular
 * works in stages: the request, permission, date and value, and the import lock, then resolving
 * the folio and line. It next rebuilds the line's unsaved accounting entries on the loaded line
 * object, checks accounts and balances, and fills the preview. Gravar saves only when Simular
 * reports no errors, writing the computed total to that same mutated line object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Acessibilidade: valor orçamentado por comando de voz — o orçamento inicial de uma rubrica e o
    /// seu reforço.
    /// </summary>
    public class ValorOrcamentoAcessService
    {
        const string SemPermissaoGravar =
            "Sem permissão para alterar o orçamento.";

        /// <summary>
        /// One instance per service, used for the import lock, the total to save and the save
        /// itself.
        /// </summary>
        readonly OrcamentoService _orc = new OrcamentoService();

        /// <summary>Simula o orçamento da rubrica sem gravar nada.</summary>
        public ResultadoOperacao<PreviaValorOrcamento> Validar(
            ContextoOperacao ctx, TipoValorOrcamento tipo, PedidoValorOrcamento pedido)
        {
            Simulacao s = Simular(ctx, tipo, pedido);
            // All collected messages go back as a failure, and any warnings are dropped in that
            // case.
            if (s.Erros.Count > 0)
                return ResultadoOperacao<PreviaValorOrcamento>.Falha(s.Erros.ToArray());
            return ResultadoOperacao<PreviaValorOrcamento>.Ok(s.Previa, s.Avisos);
        }

        /// <summary>Grava a alteração ao orçamento.</summary>
        public ResultadoOperacao<ValorOrcamentoGravado> Gravar(
            ContextoOperacao ctx, TipoValorOrcamento tipo, PedidoValorOrcamento pedido)
        {
            // The whole simulation runs again rather than reusing an earlier preview, so data
            // changed since Validar is seen.
            Simulacao s = Simular(ctx, tipo, pedido);
            if (s.Erros.Count > 0)
                return ResultadoOperacao<ValorOrcamentoGravado>.Falha(s.Erros.ToArray());

            PreviaValorOrcamento previa = s.Previa;
            // Simular has already rebuilt the line's entry lists, so only the total needs setting
            // before the save.
            s.Linha.Valor_Orcamentado = previa.OrcamentadoDepois;
            _orc.SaveLinhaOrcamentoDespesa(ctx.IdEscola, ctx.Ano, s.Orcamento.PK_Orcamento, s.Linha, ctx.LogIP);

            var gravado = new ValorOrcamentoGravado
            {
                Folio = previa.Folio,
                Rubrica = previa.Rubrica,
                Orcamentado = previa.OrcamentadoDepois,
                Disponivel = previa.DisponivelDepois
            };
            // Warnings from the simulation are not carried into the saved result.
            return ResultadoOperacao<ValorOrcamentoGravado>.Ok(gravado, null);
        }

        Simulacao Simular(ContextoOperacao ctx, TipoValorOrcamento tipo, PedidoValorOrcamento pedido)
        {
            var s = new Simulacao();
            // A null request stops here, before permission or any data is read.
            if (pedido == null) { s.Erros.Add("Pedido vazio."); return s; }

            // A non-null reason is the refusal message and ends the simulation.
            string motivo = PermissoesMenuVoz.Verificar(ctx, "Movimentos", "Orçamento", AcaoMenu.Gravar,
                SemPermissaoGravar, true);
            if (motivo != null) { s.Erros.Add(motivo); return s; }

            // A data e o valor.
            int anoCivil = UtilService.GetAnoCivilCorreto(ctx.Ano);
            // A blank date falls back to DataPorDefeito: today, or 31 December when today is
            // outside the economic year.
            DateTime? data = ValidadorOrcamento.LerData(pedido.Data, ValidadorOrcamento.DataPorDefeito(DateTime.Today, anoCivil));
            // Date and value errors are gathered together, so one reply can report both.
            if (data == null)
            {
                s.Erros.Add(ValidadorOrcamento.DataInvalida);
            }
            else
            {
                s.Erros.AddRange(ValidadorOrcamento.ValidarData(data.Value, anoCivil,
                    new UtilService().GetListaMesesBloqueado(ctx.IdEscola, ctx.Ano)));
            }
            // The value is checked even when the date failed.
            s.Erros.AddRange(ValidadorOrcamento.ValidarValor(pedido.Valor));

            // O orçamento inicial não pode ser alterado quando há uma proposta de orçamento importada no ano.
            if (tipo == TipoValorOrcamento.InicialDespesa && _orc.TemImportacaoPropostaOrcamentoAssociadaNoAno(ctx.Ano))
                s.Erros.Add(ValidadorOrcamento.InicialBloqueado);

            // Any error so far stops the simulation before the folio or line is loaded.
            if (s.Erros.Count > 0) return s;

            var resolver = new ResolucaoOrcamento(ctx);
            string erro;
            s.Orcamento = resolver.Orcamento(pedido.Folio, out erro);
            // The resolver sets erro when it returns null, and that message becomes the only
            // error.
            if (s.Orcamento == null) { s.Erros.Add(erro); return s; }
            s.Linha = resolver.Linha(s.Orcamento, resolver.Linhas(s.Orcamento), pedido.Rubrica, pedido.IdLinha, out erro);
            if (s.Linha == null) { s.Erros.Add(erro); return s; }

            DTOOrcamento folio = s.Orcamento;
            DTOOrcamentoLinha rubrica = s.Linha;

            // Se já há orçamento inicial, perguntar substituir ou acrescentar;
            // acrescentar é a resposta por defeito.
            bool acrescentar = true;
            // Only the initial amount asks whether to replace or add. A reinforcement keeps
            // acrescentar true, which shows only in the preview.
            if (tipo == TipoValorOrcamento.InicialDespesa)
            {
                string pergunta = ValidadorOrcamento.PerguntaSubstituirOuAcrescentar(
                    rubrica._ValorPocOrcamentoInicial, pedido.Acrescentar);
                // The question goes back as an error, so nothing is saved until the caller repeats
                // the request with Acrescentar set.
                if (pergunta != null) { s.Erros.Add(pergunta); return s; }
                // When the current initial amount is zero, no question is asked and a missing
                // answer counts as adding.
                acrescentar = pedido.Acrescentar ?? true;
            }

            double novoValor = UtilService.Arredonda(pedido.Valor, 2);
            double orcamentadoAntes = UtilService.Arredonda(rubrica.Valor_Orcamentado, 2);
            double inicialAtual = UtilService.Arredonda(rubrica._ValorPocOrcamentoInicial, 2);
            DateTime dataRegisto = data.Value.Date;
            var oSNC = new SNCOrcamentoService();
            var controlador = new ContasOrcamentoService();

            if (tipo == TipoValorOrcamento.InicialDespesa)
            {
                // Retiram-se os lançamentos ainda não gravados antes de os formar de novo.
                if (rubrica._RegistosPOCInicial == null) rubrica._RegistosPOCInicial = new List<DTOLancamentoContaPOC>();
                // Entries with a key of zero or less are unsaved. Removing them keeps repeated
                // simulations on the same line from piling up entries, while saved entries stay.
                rubrica._RegistosPOCInicial.RemoveAll(x => x._PKLancamentoConta <= 0);

                // The annulment call is made only when replacing, and it receives the saved
                // entries and the registration date.
                if (!acrescentar)
                    oSNC.AnulaMovimentosOrcExistentes_NovosRegistos(rubrica._RegistosPOCInicial, dataRegisto);

                // The list returned by the service replaces the line's list and becomes the input
                // to the checks below.
                rubrica._RegistosPOCInicial = controlador.CreateLancamentosPOCOrcamentoDespesaInicial(
                    ctx.IdEscola, ctx.Ano, dataRegisto, novoValor, folio.fk_FonteFinanciamento,
                    folio.FK_Atividade, rubrica.FK_ClassificacaoEconomica, rubrica.Classificacao_Economica,
                    rubrica._RegistosPOCInicial);
            }
            else
            {
                if (rubrica._RegistoPOCReforco == null) rubrica._RegistoPOCReforco = new List<DTOLancamentoContaPOC>();
                // The reinforcement follows the same pattern but has no replace option.
                rubrica._RegistoPOCReforco.RemoveAll(x => x._PKLancamentoConta <= 0);
                rubrica._RegistoPOCReforco = controlador.CreateLancamentosPOCOrcamentoDespesaReforco(
                    ctx.IdEscola, ctx.Ano, dataRegisto, novoValor, folio.fk_FonteFinanciamento,
                    folio.Num_FonteFinanciamento, folio.FK_Atividade, folio.Num_Atividade,
                    rubrica.FK_ClassificacaoEconomica, rubrica.Classificacao_Economica, rubrica._RegistoPOCReforco);
            }

            // Contas dos lançamentos por gravar, conferidas antes de calcular os saldos.
            List<string> contas = new[]
                {
                    rubrica._RegistosPOCInicial, rubrica._RegistoPOCReforco, rubrica._RegistoPOCAnulacao,
                    rubrica._RegistoPOCCreditosEspeciais, rubrica._RegistoPOCDotacoesRetCativos,
                    rubrica._RegistoPOCDotacoesRetDescativos
                }
                .Where(x => x != null).SelectMany(x => x)
                .Where(x => x._PKLancamentoConta <= 0).Select(x => x._ContaPOC).ToList();
            // Only unsaved entries from the six entry lists have their accounts checked, and null
            // lists are skipped.
            var controloServ = new ValidacaoService();
            List<string> contasInvalidas = controloServ.CheckContasPocValidas(ctx.Ano, contas);

            // Both the total and the 024 balance are computed from the line as mutated above.
            double valorOrcamentado = _orc.GetValorOrcamentoDespesaParaGravar(rubrica, ctx.Ano);
            double saldo024 = oSNC.GetSaldoConta024_ParaGravarOrcDesp(rubrica);
            s.Erros.AddRange(ValidadorOrcamento.ValidarGravacao(contasInvalidas, valorOrcamentado,
                rubrica._ValorPocCabimentos, oSNC.CheckSaldoConta021_ParaGravarOrcDesp(rubrica), saldo024));
            if (s.Erros.Count > 0) return s;

            // The warning appears only when a non-zero initial amount is replaced. A current 1000
            // replaced by 400 reads "… 1 000,00 € é anulado e substituído por 400,00 €."
            if (tipo == TipoValorOrcamento.InicialDespesa && !acrescentar && inicialAtual != 0)
                s.Avisos.Add("O orçamento inicial de " + ValidadorOrcamento.Euros(inicialAtual) +
                             " é anulado e substituído por " + ValidadorOrcamento.Euros(novoValor) + ".");

            // DisponivelDepois is the 024 balance minus commitments: a balance of 5000 with 1200
            // committed gives 3800.
            s.Previa = new PreviaValorOrcamento
            {
                Folio = folio._NumFolio,
                DescricaoFolio = folio._DescricaoFolio,
                IdLinha = rubrica.PK_OrcamentoLinha,
                Rubrica = resolver.Texto(rubrica),
                DescricaoRubrica = rubrica.Classif_Descricao,
                Data = dataRegisto.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Valor = novoValor,
                Acrescentar = acrescentar,
                OrcamentadoAntes = orcamentadoAntes,
                OrcamentadoDepois = UtilService.Arredonda(valorOrcamentado, 2),
                Cabimentado = UtilService.Arredonda(rubrica._ValorPocCabimentos, 2),
                DisponivelDepois = UtilService.Arredonda(saldo024 - rubrica._ValorPocCabimentos, 2)
            };
            // Previa is set only on this path, so every early return leaves it null.
            return s;
        }

        /// <summary>Resultado do cálculo do pedido.</summary>
        sealed class Simulacao
        {
            /// <summary>
            /// Set when the folio is resolved, and used by Gravar for the budget key.
            /// </summary>
            public DTOOrcamento Orcamento;
            /// <summary>
            /// The loaded line, mutated during the simulation and saved as-is by Gravar.
            /// </summary>
            public DTOOrcamentoLinha Linha;
            public PreviaValorOrcamento Previa;
            /// <summary>
            /// A non-empty list means failure; it may also carry the replace-or-add question.
            /// </summary>
            public readonly List<string> Erros = new List<string>();
            public readonly List<string> Avisos = new List<string>();
        }
    }

    /// <summary>Confirmação de um valor orçamentado alterado por voz.</summary>
    public class ValorOrcamentoGravado
    {
        /// <summary>
        /// Copied from the preview's folio, line text, new total and available amount after the
        /// save.
        /// </summary>
        public int Folio { get; set; }
        public string Rubrica { get; set; }
        public double Orcamentado { get; set; }
        public double Disponivel { get; set; }
    }

    public enum TipoValorOrcamento
    {
        InicialDespesa,
        Reforco
    }
}
