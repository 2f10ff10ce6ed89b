/*
 * A spoken request to create a needs request (RN): supplier, products and the state it is left in.
 * Numbers and dates may be missing; Validar fills them and Gravar expects them back. Dates are
 * yyyy-MM-dd; DataEstado is the date of the chosen state, DataCabimento the commitment date of an
 * authorised RN.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    public class PedidoRN
    {
        public int? Numero { get; set; }
        public string Data { get; set; }
        public int IdFornecedor { get; set; }
        public int IdRequisitante { get; set; }
        public string Requisitante { get; set; }
        public string Estado { get; set; }
        public string DataEstado { get; set; }
        public string DataCabimento { get; set; }
        public int? NumeroCabimento { get; set; }
        public string Observacoes { get; set; }
        public List<PedidoLinhaRN> Linhas { get; set; } = new List<PedidoLinhaRN>();
    }

    /// <summary>
    /// One product of the request: a missing price takes the last one; the fólio by id or spoken
    /// number, and the rubrica by id or spoken text, are optional when the history or the fólio decides.
    /// </summary>
    public class PedidoLinhaRN
    {
        public int IdProduto { get; set; }
        public double Quantidade { get; set; }
        public double? PrecoUnitario { get; set; }
        public int IdFolio { get; set; }
        public string Folio { get; set; }
        public int IdClassificacao { get; set; }
        public string Rubrica { get; set; }
    }
}
