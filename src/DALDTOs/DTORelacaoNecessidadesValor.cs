/*
 * Holds one product line of a needs request: the product, quantity, unit price, VAT key and value,
 * and total. It also keeps the economic classification with its alinea and subalinea, the folio
 * and funding source, whether cabimento and authorisation were accepted, the RDF and requisition
 * keys, and the Economato flag.
 */
using System;

namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Uma linha (produto) de uma relação de necessidades, com o fólio, a rubrica e o estado do cabimento e da autorização.</summary>
    public class DTORelacaoNecessidadesValor
    {
        /// <summary>
        /// Sets each of the twenty properties exactly once from a parameter. Because this is the
        /// only constructor, every line needs all twenty-nine arguments. A caller passing arguments
        /// by position must follow the order of this parameter list, not the order of the
        /// properties.
        /// </summary>
        public DTORelacaoNecessidadesValor(int id, int fkRubrica, string artigo, double quantidade, double precoUnitario, int ivaAplicavel, string aplicacaoCriterioIVA,
            double totalSemIva, double totalValorIva, int idClassificacao, string classificacao, int idFolio, string tipoFolio, string anoFolio,
            string origemFinanciamento, string atividade, bool anaClassif, bool anaFolio, string anoLetivo, string criteriosObs, int idLocalProgramadorDestino,
            int custeioDestino, int custeioDestinoValor, string criterioECustos, string criterioEConsumos, bool temDespesaMaterialEscritorioLinha, string dtoDDOT,
            DateTime dataUltimaATProduto, string gedIdAT)
        {
            PK_RelacaoNecessidadesValor = id;
            FK_Produto = fkRubrica;
            Nome_Produto = artigo;
            Quantidade_Necessaria = quantidade;
            Valor_Unitario = precoUnitario;
            FK_Iva = ivaAplicavel;
            Valor_IVA = aplicacaoCriterioIVA;
            ValorTotal_ComIva = totalSemIva;
            FK_ClassificacaoEconomica = idClassificacao;
            Nome_ClassificacaoEconomica = classificacao;
            FK_Folio = idFolio;
            Tipo_Folio = tipoFolio;
            Nome_FonteFinanciamento = origemFinanciamento;
            Cabimentacao_Aceite = anaClassif;
            Autorizacao_Aceite = anaFolio;
            FK_RDF = idLocalProgramadorDestino;
            FK_Requisicao = custeioDestino;
            _AlineaClassifEcon = criterioECustos;
            _SubAlineaClassifEcon = criterioEConsumos;
            Economato = temDespesaMaterialEscritorioLinha;
        }

        public int PK_RelacaoNecessidadesValor { get; set; }
        public int FK_Produto { get; set; }
        public string Nome_Produto { get; set; }
        public double Quantidade_Necessaria { get; set; }
        public double Valor_Unitario { get; set; }
        public int FK_Iva { get; set; }
        /// <summary>
        /// The VAT value is kept as text, while FK_Iva holds the integer key of the rate.
        /// </summary>
        public string Valor_IVA { get; set; }
        public double ValorTotal_ComIva { get; set; }
        public int FK_ClassificacaoEconomica { get; set; }
        public string Nome_ClassificacaoEconomica { get; set; }
        public int FK_Folio { get; set; }
        public string Tipo_Folio { get; set; }
        public string Nome_FonteFinanciamento { get; set; }
        /// <summary>
        /// Both acceptance flags default to false, so a line counts as not accepted for cabimento
        /// or authorisation unless the constructor receives true.
        /// </summary>
        public bool Cabimentacao_Aceite { get; set; }
        public bool Autorizacao_Aceite { get; set; }
        public int FK_RDF { get; set; }
        public int FK_Requisicao { get; set; }
        public string _AlineaClassifEcon { get; set; }
        public string _SubAlineaClassifEcon { get; set; }
        public bool Economato { get; set; }
    }
}
