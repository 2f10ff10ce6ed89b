/*
 * Holds one rubric of a folio's expense budget. It carries the economic classification split into
 * alinea and subalinea, the budgeted amount and the totals read from ledger entries. It also keeps
 * one list of entries for each kind of movement: initial budget, reinforcement, annulment, special
 * credits, and captive and released appropriations.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Uma rubrica do orçamento de despesa, com os valores lidos dos lançamentos e os lançamentos por gravar.</summary>
    public class DTOOrcamentoLinha
    {
        public int PK_OrcamentoLinha { get; set; }
        public int FK_ClassificacaoEconomica { get; set; }
        public string Classificacao_Economica { get; set; }
        public string Classif_Alinea { get; set; }
        public string Classif_SubAlinea { get; set; }
        public string Classif_Descricao { get; set; }
        public double Valor_Orcamentado { get; set; }
        public double _ValorPocCabimentos { get; set; }
        public double _ValorPocOrcamentoInicial { get; set; }
        public double Encargos_Assumidos { get; set; }
        /// <summary>
        /// None of the lists has an initialiser, so each starts as null until the caller assigns
        /// it.
        /// </summary>
        public List<DTOLancamentoContaPOC> _RegistosPOCInicial { get; set; }
        public List<DTOLancamentoContaPOC> _RegistoPOCReforco { get; set; }
        public List<DTOLancamentoContaPOC> _RegistoPOCAnulacao { get; set; }
        public List<DTOLancamentoContaPOC> _RegistoPOCCreditosEspeciais { get; set; }
        public List<DTOLancamentoContaPOC> _RegistoPOCDotacoesRetCativos { get; set; }
        public List<DTOLancamentoContaPOC> _RegistoPOCDotacoesRetDescativos { get; set; }
    }
}
