/*
 * Holds the header of one needs request: its number, date, requester and remarks, the dates of
 * cabimento and authorisation, and its cabimento number. It also keeps its link to a SASE request,
 * whether it is closed, and a measure.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Uma relação de necessidades (RN); as datas como a base de dados as guarda (dd-MM-yyyy).</summary>
    public class DTORelacaoNecessidades
    {
        /// <summary>
        /// Sets each of the twelve properties below from the parameter of the same meaning. Because
        /// this constructor is declared there is no parameterless one, so all twenty-six arguments
        /// are needed to build a request.
        /// </summary>
        public DTORelacaoNecessidades(int pkRelacaoNecessidades, int numeroRelacao, string numeroRelacaoTexto, string dataRelacao, int fkRequisitante,
            string nomeRequisitante, string observacoes, string texto8, string texto9, string dataCabimento, string texto11, string dataAutorizacao,
            string texto13, string texto14, string texto15, bool opcao16, double valor17, bool opcao18, int fkRelacaoNecessidadesSASE, string texto20,
            int numero21, List<DTOFolio> folios, int numeroCabimento, InovarServices.DALDTOsSASE.DTORelacaoNecessidades relacaoSASE, bool relacaoEncerrada, int medida)
        {
            PK_RelacaoNecessidades = pkRelacaoNecessidades;
            Numero_Relacao = numeroRelacao;
            Data_Relacao = dataRelacao;
            FK_Requisitante = fkRequisitante;
            Nome_Requisitante = nomeRequisitante;
            Observacoes = observacoes;
            Data_Cabimento = dataCabimento;
            Data_Autorizacao = dataAutorizacao;
            FK_RelacaoNecessidadesSASE = fkRelacaoNecessidadesSASE;
            NumeroCabimento = numeroCabimento;
            _RelacaoEncerrada = relacaoEncerrada;
            Medida = medida;
        }

        public int PK_RelacaoNecessidades { get; set; }
        public int Numero_Relacao { get; set; }
        public string Data_Relacao { get; set; }
        public int FK_Requisitante { get; set; }
        public string Nome_Requisitante { get; set; }
        public string Observacoes { get; set; }
        public string Data_Cabimento { get; set; }
        public string Data_Autorizacao { get; set; }
        /// <summary>
        /// Key of the linked SASE request; the SASE request object itself has a type from the
        /// InovarServices.DALDTOsSASE namespace.
        /// </summary>
        public int FK_RelacaoNecessidadesSASE { get; set; }
        /// <summary>
        /// The cabimento number is an int and is separate from Data_Cabimento, which holds only its
        /// date as text.
        /// </summary>
        public int NumeroCabimento { get; set; }
        public bool _RelacaoEncerrada { get; set; }
        public int Medida { get; set; }
    }
}
