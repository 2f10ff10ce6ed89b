/*
 * Creates an expense budget on a budget sheet in two steps: Validar returns a preview with
 * warnings, and Gravar writes it. Both go through Preparar, so the checks run again at write time.
 * A named sheet must exist, be active and agree with any FF or activity given. With no sheet
 * named, the FF and activity select an existing active sheet, or a preview asks for a new
 * automatic sheet. A sheet may end up with at most one budget.
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Cria um orçamento num fólio. Fólio indicado: usa-se esse mesmo, se estiver ativo e ainda
    /// não tiver orçamento. Não indicado: a FF e a atividade chegam e o orçamento fica no fólio
    /// ativo que já lhes corresponde, ou num fólio novo, automático.
    /// </summary>
    public class OrcamentoFolioAcessService
    {
        private const string SemPermissaoCriar = "Sem permissão para criar orçamentos.";

        // Antes deste ano o fólio tem de ser indicado.
        private const int AnoFolioAutomatico = 2023;

        private readonly OrcamentoService _orc = new OrcamentoService();
        private readonly FolioService _folios = new FolioService();

        /// <summary>
        /// Gives a preview without writing anything, and passes on Preparar's warnings, such as
        /// that a new sheet will be created.
        /// </summary>
        public ResultadoOperacao<PreviaOrcamentoFolio> Validar(ContextoOperacao ctx, PedidoOrcamentoFolio pedido)
        {
            var erros = new List<string>();
            var avisos = new List<string>();
            var previa = Preparar(ctx, pedido, erros, avisos);
            if (erros.Count > 0)
                return ResultadoOperacao<PreviaOrcamentoFolio>.Falha(erros.ToArray());
            return ResultadoOperacao<PreviaOrcamentoFolio>.Ok(previa, avisos);
        }

        /// <summary>
        /// Runs Preparar again instead of trusting an earlier preview, so a budget created
        /// meanwhile is refused. Warnings go to a list that is thrown away, because only errors
        /// stop the write.
        /// </summary>
        public ResultadoOperacao<OrcamentoFolioCriado> Gravar(ContextoOperacao ctx, PedidoOrcamentoFolio pedido)
        {
            var erros = new List<string>();
            var previa = Preparar(ctx, pedido, erros, new List<string>());
            if (erros.Count > 0 || previa == null)
                return ResultadoOperacao<OrcamentoFolioCriado>.Falha(erros.ToArray());

            var folio = previa.IdFolio;
            // The new sheet is created only here, at write time. A returned id of 0 means it was
            // not created, and then no budget is written.
            if (previa.FolioNovo)
            {
                folio = _folios.SaveFolioAutomatico(
                    ctx.IdEscola, ctx.Ano, previa.IdFF, previa.NumeroFF, previa.IdAtividade,
                    previa.NumeroAtividade, 0, ctx.LogIP);
                if (folio == 0)
                    return ResultadoOperacao<OrcamentoFolioCriado>.Falha("Fólio inválido");
            }

            var id = _orc.SaveOrcamentoDespesa(0, ctx.IdEscola, ctx.Ano, previa.IdAtividade,
                previa.IdFF, folio, false, ctx.LogIP, true);

            // The sheet is read back to report its number. If it cannot be read, the preview
            // number is used, which is 0 for a new sheet.
            var f = _folios.GetDadosFolio(folio);
            return ResultadoOperacao<OrcamentoFolioCriado>.Ok(new OrcamentoFolioCriado
            {
                IdOrcamento = id,
                Folio = f == null ? previa.Numero : f.Tipo_Folio,
            });
        }

        /// <summary>
        /// A parte comum a validar e gravar: devolve a prévia, ou deixa os erros — validar e gravar
        /// não podem decidir de maneira diferente o que é um fólio válido.
        /// </summary>
        private PreviaOrcamentoFolio Preparar(ContextoOperacao ctx, PedidoOrcamentoFolio pedido,
                                              List<string> erros, List<string> avisos)
        {
            // Every error is returned through the erros list, together with a null preview.
            // Callers test erros, and Gravar also tests for null.
            if (pedido == null)
            {
                erros.Add("Pedido vazio.");
                return null;
            }

            var erro = PermissoesMenuVoz.Verificar(ctx, ResolucaoOrcamento.GrupoMenu, ResolucaoOrcamento.NomeMenu, AcaoMenu.Criar, SemPermissaoCriar);
            if (erro != null) { erros.Add(erro); return null; }

            var folios = _folios.GetFolios(ctx.IdEscola, ctx.Ano);

            DTOFolio folio;
            if (!string.IsNullOrWhiteSpace(pedido.Folio))
            {
                // Sheet numbers are compared with ValidadorOrcamento.MesmoNumero against
                // Tipo_Folio as text.
                folio = folios.FirstOrDefault(x => ValidadorOrcamento.MesmoNumero(x.Tipo_Folio.ToString(), pedido.Folio));
                if (folio == null)
                {
                    erros.Add("Fólio inválido");
                    return null;
                }

                // The checks for inactive sheet, FF and activity all add their errors before
                // returning, so the user hears every problem at once. FF and activity are checked
                // only when the request gives them.
                if (!folio.Ativo)
                    erros.Add("O fólio " + folio.Tipo_Folio + " não está ativo.");
                if (!string.IsNullOrWhiteSpace(pedido.NumeroFF) && !ValidadorOrcamento.MesmoNumero(folio.Descricao_FonteFinanciamento, pedido.NumeroFF))
                    erros.Add("Fonte de Financiamento inválida para este Fólio.");
                if (!string.IsNullOrWhiteSpace(pedido.NumeroAtividade) && !ValidadorOrcamento.MesmoNumero(folio.Descricao_Atividade, pedido.NumeroAtividade))
                    erros.Add("Atividade inválida para este Fólio.");
                if (erros.Count > 0)
                    return null;
            }
            else
            {
                // The automatic path needs both FF and activity. They are looked up in the tables
                // of ctx.Ano, and a missing one adds its own error, so both can be reported.
                if (ctx.Ano < AnoFolioAutomatico)
                {
                    erros.Add("Indique o fólio.");
                    return null;
                }

                var tabelas = new TabelasService();
                var ff = tabelas.GetListaFontesFinanciamento(ctx.Ano).FirstOrDefault(x => ValidadorOrcamento.MesmoNumero(x.Numero_FonteFianciamento, pedido.NumeroFF));
                var at = tabelas.GetListaAtividades(ctx.Ano).FirstOrDefault(x => ValidadorOrcamento.MesmoNumero(x.Numero_Atividade, pedido.NumeroAtividade));
                if (ff == null) erros.Add("Fonte Financiamento inválida");
                if (at == null) erros.Add("Atividade inválida");
                if (ff == null || at == null)
                    return null;

                // Reuses the first active sheet whose FF and activity ids both match. Inactive
                // sheets with the same pair are ignored.
                folio = folios.FirstOrDefault(x => x.Ativo && x.FK_FonteFinanciamento == ff.PK_FonteFinanciamento && x.FK_Atividade == at.PK_Atividade);
                if (folio == null)
                {
                    avisos.Add("É criado um fólio novo para a FF " + ff.Numero_FonteFianciamento.Trim()
                             + " e a atividade " + at.Numero_Atividade.Trim() + ".");
                    // A new sheet returns here, before the one-budget check, because it has no id
                    // to check. IdFolio and Numero stay 0 until Gravar creates the sheet.
                    return new PreviaOrcamentoFolio
                    {
                        IdFolio = 0,
                        Numero = 0,
                        FolioNovo = true,
                        Descricao = string.Format("FF{0}, Ativ.{1}", ff.Numero_FonteFianciamento, at.Numero_Atividade),
                        IdFF = ff.PK_FonteFinanciamento,
                        NumeroFF = ff.Numero_FonteFianciamento,
                        IdAtividade = at.PK_Atividade,
                        NumeroAtividade = at.Numero_Atividade,
                    };
                }
                avisos.Add("Já existe o fólio " + folio.Tipo_Folio + " para esta FF e atividade: o orçamento fica nesse fólio.");
            }

            // Um fólio só pode ter um orçamento.
            if (_orc.GetOrcamentosDespesa(ctx.IdEscola, ctx.Ano).Any(o => o._FKFolio == folio.PK_Folio)
                || _orc.CheckOrcamentoDespesaJaExiste(ctx.IdEscola, ctx.Ano, folio.FK_Atividade,
                       folio.FK_FonteFinanciamento, folio.PK_Folio))
            {
                erros.Add("Já existe um Orçamento com estes dados (fólio " + folio.Tipo_Folio + ").");
                return null;
            }

            return new PreviaOrcamentoFolio
            {
                IdFolio = folio.PK_Folio,
                Numero = folio.Tipo_Folio,
                Descricao = folio.Descricao_Folio,
                FolioNovo = false,
                IdFF = folio.FK_FonteFinanciamento,
                NumeroFF = folio.Descricao_FonteFinanciamento,
                IdAtividade = folio.FK_Atividade,
                NumeroAtividade = folio.Descricao_Atividade,
            };
        }
    }

    /// <summary>
    /// Result of Gravar: the new budget id and the number of the sheet that holds it.
    /// </summary>
    public class OrcamentoFolioCriado
    {
        public int IdOrcamento { get; set; }
        public int Folio { get; set; }
    }

    /// <summary>
    /// Request from voice. Folio, when given, takes precedence over NumeroFF and NumeroAtividade in
    /// choosing the sheet.
    /// </summary>
    public class PedidoOrcamentoFolio
    {
        public string Folio { get; set; }
        public string NumeroFF { get; set; }
        public string NumeroAtividade { get; set; }
        public string ChaveIdempotencia { get; set; }
    }

    /// <summary>
    /// Preview shared by Validar and Gravar. When FolioNovo is true, IdFolio and Numero are 0 and
    /// Gravar creates the sheet from IdFF, NumeroFF, IdAtividade and NumeroAtividade.
    /// </summary>
    public class PreviaOrcamentoFolio
    {
        public int IdFolio { get; set; }
        public int Numero { get; set; }
        public string Descricao { get; set; }
        public bool FolioNovo { get; set; }
        public int IdFF { get; set; }
        public string NumeroFF { get; set; }
        public int IdAtividade { get; set; }
        public string NumeroAtividade { get; set; }
    }
}
