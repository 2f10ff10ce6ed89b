/*
 * Holds the request and preview shapes for setting a value on a budget line, and
 * ResolucaoOrcamento, the shared resolver used by the budget voice services. The resolver goes
 * from a spoken sheet number to its expense budget, to the visible lines, to one line by id or by
 * spoken code. It also gives each line's spoken text and its available amount. Each instance is
 * tied to one ContextoOperacao, whose school, year and TemAse flag shape every query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core.Shared;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// IdLinha, when above 0, chooses the line before Rubrica is looked at (see Linha). Acrescentar
    /// is nullable, so "not said" is kept apart from false.
    /// </summary>
    public class PedidoValorOrcamento
    {
        public string Folio { get; set; }
        public string Rubrica { get; set; }
        public int IdLinha { get; set; }
        public double Valor { get; set; }
        public string Data { get; set; }
        public bool? Acrescentar { get; set; }
        public string ChaveIdempotencia { get; set; }
    }

    public class PreviaValorOrcamento
    {
        public int Folio { get; set; }
        public string DescricaoFolio { get; set; }
        public int IdLinha { get; set; }
        public string Rubrica { get; set; }
        public string DescricaoRubrica { get; set; }
        public string Data { get; set; }
        public double Valor { get; set; }
        public bool Acrescentar { get; set; }
        public double OrcamentadoAntes { get; set; }
        public double OrcamentadoDepois { get; set; }
        public double Cabimentado { get; set; }
        public double DisponivelDepois { get; set; }
    }

    /// <summary>
    /// As perguntas e os cálculos que só a resolução da rubrica sabe: o orçamento de um fólio,
    /// as linhas visíveis, a linha pedida, o disponível e o texto a dizer.
    /// </summary>
    public class ResolucaoOrcamento
    {
        /// <summary>
        /// Menu group and name used by the budget permission checks in the other services.
        /// </summary>
        public const string GrupoMenu = "Movimentos";
        public const string NomeMenu = "Orçamento";

        private readonly ContextoOperacao _ctx;
        private readonly OrcamentoService _orc = new OrcamentoService();

        public ResolucaoOrcamento(ContextoOperacao ctx) { _ctx = ctx; }

        public DTOOrcamento Orcamento(string folio, out string erro)
        {
            erro = null;
            if (string.IsNullOrWhiteSpace(folio))
            {
                erro = "Indique o fólio.";
                return null;
            }

            // Takes the first budget whose sheet number matches the spoken text under MesmoNumero.
            var o = _orc.GetOrcamentosDespesa(_ctx.IdEscola, _ctx.Ano)
                .FirstOrDefault(x => ValidadorOrcamento.MesmoNumero(x._NumFolio.ToString(), folio));
            if (o == null)
                erro = "Não existe orçamento para o fólio " + folio.Trim() + " em " + _ctx.Ano + ".";
            return o;
        }

        public List<DTOOrcamentoLinha> Linhas(DTOOrcamento o)
        {
            // The lines are queried for the whole civil year that UtilService.GetAnoCivilCorreto
            // derives from ctx.Ano, from 1 January to 31 December.
            var anoCivil = UtilService.GetAnoCivilCorreto(_ctx.Ano);
            var porGrupo = _orc.GetOrcamentosDespesaLinhas(_ctx.IdEscola, o, _ctx.Ano,
                new DateTime(anoCivil, 1, 1), new DateTime(anoCivil, 12, 31), false, _ctx.TemAse, 0,
                (List<int>)null, (DataTable)null, (ProgressReporter)null, false);

            // These are the first parts of the sheet's economic classifications.
            // RubricaVoz.Visivel uses them to keep zero-budget lines whose chapter belongs to the
            // sheet.
            var capitulos = new HashSet<string>(new ClassificacaoEconomicaService()
                .GetClassificacoesEconomicasDoFolio(_ctx.IdEscola, o._FKFolio, _ctx.Ano)
                .Select(c => c.Classif_1Parte));

            // The lines come grouped in a dictionary. They are flattened into one list, and lines
            // that are not visible are dropped.
            return porGrupo.Values
                .SelectMany(l => l)
                .Where(l => RubricaVoz.Visivel(l.Classificacao_Economica, l.Valor_Orcamentado, capitulos))
                .ToList();
        }

        public DTOOrcamentoLinha Linha(DTOOrcamento o, List<DTOOrcamentoLinha> linhas, string rubrica, int idLinha, out string erro)
        {
            erro = null;
            // A positive line id wins over the spoken code. If that id is not among the visible
            // lines, the line is reported as no longer in the budget.
            if (idLinha > 0)
            {
                var porId = linhas.FirstOrDefault(l => l.PK_OrcamentoLinha == idLinha);
                if (porId == null)
                    erro = "A rubrica já não existe no orçamento do fólio " + o._NumFolio + ".";
                return porId;
            }

            if (string.IsNullOrWhiteSpace(rubrica))
            {
                erro = "Indique a rubrica.";
                return null;
            }

            // Exactly one match selects the line. For several matches the message gives the count
            // and at most five texts: with 7 matches it lists five, then adds ", …" and asks which
            // one.
            var achadas = RubricaVoz.Filtrar(linhas, rubrica, Codigo);
            if (achadas.Count == 1)
                return achadas[0];

            if (achadas.Count == 0)
                erro = "A rubrica " + rubrica.Trim() + " não existe no orçamento do fólio " + o._NumFolio + ".";
            else
                erro = "Há " + achadas.Count + " rubricas começadas por " + rubrica.Trim() + ": "
                     + string.Join(", ", achadas.Take(5).Select(Texto))
                     + (achadas.Count > 5 ? ", …" : "") + ". Qual delas?";
            return null;
        }

        /// <summary>
        /// Filtering uses the same text the user hears, so a code read out from a list can be said
        /// back and found.
        /// </summary>
        public string Codigo(DTOOrcamentoLinha l) => Texto(l);

        public string Texto(DTOOrcamentoLinha l)
            => RubricaVoz.Texto(l.Classificacao_Economica, l.Classif_Alinea, l.Classif_SubAlinea, _ctx.Ano, l.Classif_Descricao);

        /// <summary>
        /// Available amount is the result of GetSaldoConta024_ParaGravarOrcDesp minus the line's
        /// _ValorPocCabimentos, rounded to 2 decimals.
        /// </summary>
        public static double Disponivel(DTOOrcamentoLinha l)
            => UtilService.Arredonda(new SNCOrcamentoService().GetSaldoConta024_ParaGravarOrcDesp(l) - l._ValorPocCabimentos, 2);

        /// <summary>
        /// Shapes one line for speech. The budgeted and committed amounts are rounded to 2
        /// decimals, and Disponivel is computed as above.
        /// </summary>
        public RubricaOrcamento ParaRubrica(DTOOrcamento o, DTOOrcamentoLinha l)
        {
            return new RubricaOrcamento
            {
                IdLinha = l.PK_OrcamentoLinha,
                Folio = o._NumFolio,
                DescricaoFolio = o._DescricaoFolio,
                Rubrica = Texto(l),
                Descricao = l.Classif_Descricao,
                Orcamentado = UtilService.Arredonda(l.Valor_Orcamentado, 2),
                Cabimentado = UtilService.Arredonda(l._ValorPocCabimentos, 2),
                Disponivel = Disponivel(l),
            };
        }
    }
}
