/*
 * Plain data holder for a requisition note and its lines; the date is kept as text and the line
 * list starts empty rather than null.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Uma RN ainda não transformada em compromisso, com as suas linhas.
    /// </summary>
    public class RNParaRequisicao
    {
        public int IdRN { get; set; }

        public int Numero { get; set; }

        public string Data { get; set; }

        public string Requisitante { get; set; }

        public int Medida { get; set; }

        public int IdRNAse { get; set; }

        public List<LinhaRNRequisicao> Linhas { get; set; } = new List<LinhaRNRequisicao>();
    }
}
