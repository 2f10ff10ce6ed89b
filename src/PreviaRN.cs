/*
 * The checked preview of a new needs request: the numbers and dates it will get (dates
 * yyyy-MM-dd), its resolved lines and total, the states the user may choose, and the budget
 * shortfalls when there is not enough for the commitment.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    public class PreviaRN
    {
        public int Numero { get; set; }
        public string Data { get; set; }
        public int IdRequisitante { get; set; }
        public string Requisitante { get; set; }
        public string Estado { get; set; }
        public int NumeroCabimento { get; set; }
        public string DataCabimento { get; set; }
        public string DataAutorizacao { get; set; }
        public List<LinhaRNVoz> Linhas { get; set; } = new List<LinhaRNVoz>();
        public double Total { get; set; }
        public List<string> OpcoesEstado { get; set; } = new List<string>();
        public List<FaltaOrcamentoRN> Faltas { get; set; } = new List<FaltaOrcamentoRN>();
    }

    /// <summary>
    /// What a fólio's rubrica lacks for the lines that need it. Tipo says what the budget needs:
    /// "inicial" (a new or empty line), "reforco" or "orcamento_folio" (the fólio has no budget).
    /// </summary>
    public class FaltaOrcamentoRN
    {
        public int IdFolio { get; set; }
        public int IdClassificacao { get; set; }
        public int Folio { get; set; }
        public string Rubrica { get; set; }
        public double Necessario { get; set; }
        public double Disponivel { get; set; }
        public double Falta { get; set; }
        public string Tipo { get; set; }
    }
}
