/*
 * A spoken request to commit ("cabimentar") or authorise an existing needs request, by its number,
 * with an optional date (yyyy-MM-dd), and the checked preview of that change.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    public class PedidoEstadoRN
    {
        public int Numero { get; set; }
        public string Estado { get; set; }
        public string Data { get; set; }
    }

    public class PreviaEstadoRN
    {
        public int IdRN { get; set; }
        public int Numero { get; set; }
        public string EstadoAntes { get; set; }
        public string EstadoDepois { get; set; }
        public int NumeroCabimento { get; set; }
        public string DataCabimento { get; set; }
        public string DataAutorizacao { get; set; }
        public double TotalAMudar { get; set; }
        public List<LinhaRNVoz> Linhas { get; set; } = new List<LinhaRNVoz>();
        public List<FaltaOrcamentoRN> Faltas { get; set; } = new List<FaltaOrcamentoRN>();
    }
}
