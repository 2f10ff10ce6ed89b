/*
 * Plain data carriers for a commitment (encargo), its products and its cost centres, with no
 * database access of their own. DTOEncargo holds the commitment's numbers, dates as text, supplier
 * keys, amounts with and without IVA, fólio and classification, payment data, cost-centre list and
 * extra-budget guide. Its long constructor fills these by position and keeps only the arguments
 * that have a property. DTOEncargoProduto does the same for one product line, keeping the line
 * total without IVA and the rate as a fraction. Dates stay strings, so callers parse them when
 * they need DateTime values.
 */
using System.Collections.Generic;

namespace ContabilidadeDAL.DALDTOs
{
    /// <summary>Um compromisso (encargo); as datas como a base de dados as guarda.</summary>
    public class DTOEncargo
    {
        public int PK_Encargo { get; set; }
        public int Numero_Compromisso { get; set; }
        /// <summary>
        /// Dates are kept as text in the database form; parse them with UtilService.CDateMinha,
        /// which accepts only the formats in its list.
        /// </summary>
        public string Data_Compromisso { get; set; }
        public int Numero_Requisicao { get; set; }
        public string Data_Requisicao { get; set; }
        public int Numero_RDF { get; set; }
        public string Data_RDF { get; set; }
        public string Numero_Fatura { get; set; }
        public string Data_Fatura { get; set; }
        public int FK_Fornecedor { get; set; }
        public string Nome_Fornecedor { get; set; }
        public int FK_AlunoFornecedor { get; set; }
        public int FK_PessoalFornecedor { get; set; }
        public int Fk_Cliente { get; set; }
        public double Valor_TotalSemIva { get; set; }
        public double Valor_Iva { get; set; }
        public double Valor_TotalComIva { get; set; }
        public int FK_Folio { get; set; }
        public string Numero_Folio { get; set; }
        public string Numero_FonteFinanc { get; set; }
        public int FK_ClassificacaoEconomica { get; set; }
        public string Classificacao_Economica { get; set; }
        public string Data_AutorizacaoPag { get; set; }
        public int NumAutorizacao { get; set; }
        public string Data_Pagamento { get; set; }
        public int FK_FolhaCofre { get; set; }
        public int FKEncargoSASE { get; set; }
        public bool _ExtraOrcamental { get; set; }
        public int _FKEncargoEstornado { get; set; }
        public string _KeyEncargoSimplificado { get; set; }
        /// <summary>
        /// Starts empty, so an instance from the parameterless constructor can be added to at once;
        /// the long constructor replaces it with its argument, and a null argument leaves it null.
        /// </summary>
        public List<DTOEncargoCentroCusto> CentrosCusto { get; set; } = new List<DTOEncargoCentroCusto>();
        public DTOEncargoGuiaExtraOrc GuiaExtraOrc { get; set; }

        /// <summary>
        /// For object initialisers: every property keeps its default (0, null or false) except
        /// CentrosCusto.
        /// </summary>
        public DTOEncargo() { }

        /// <summary>O compromisso todo, pela ordem das colunas do ecrã; os valores que esta camada não lê não se guardam.</summary>
        public DTOEncargo(int pkEncargo, int numeroCompromisso, string dataCompromisso, int numeroRequisicao,
            string numeroFatura, int numeroRDF, string dataRDF, string dataRequisicao, string dataFatura,
            int fkFornecedor, string nomeFornecedor, int fkAlunoFornecedor, int fkPessoalFornecedor,
            double valorTotalSemIva, double valorIva, double valorTotalComIva, int fkFolio, string numeroFolio,
            string numeroFonteFinanc, string numeroAtividade, int fkClassificacaoEconomica, string classificacaoEconomica,
            int fkCliente, int numAutorizacao, string dataAutorizacaoPag, string dataPagamento, int fkFolhaCofre,
            string observacoes, string numeroGuia, string dataGuia, double valorRequisicao, double valorDesconto,
            double valorAPagar, List<DTOEncargoCentroCusto> centrosCusto, string contaFornecedor, string contaPOC,
            bool extraOrcamental, int fkEncargoEstornado, int fkEncargoSASE, int fkContrato, int fkRelacaoNecessidades,
            int fkProcedimento, int? fkEncargoOrigem, int numeroCabimento, string keyEncargoSimplificado, int fkTipoEncargo,
            string codigoTipoEncargo, string descricaoTipoEncargo, DTOEncargoGuiaExtraOrc guiaExtraOrc)
        {
            // Arguments are positional and their order differs from the properties: numeroFatura
            // comes before numeroRDF, dataRequisicao after dataRDF, and fkCliente after
            // classificacaoEconomica, so a caller must follow the parameter list.
            PK_Encargo = pkEncargo; Numero_Compromisso = numeroCompromisso; Data_Compromisso = dataCompromisso;
            Numero_Requisicao = numeroRequisicao; Numero_Fatura = numeroFatura; Numero_RDF = numeroRDF; Data_RDF = dataRDF;
            Data_Requisicao = dataRequisicao; Data_Fatura = dataFatura; FK_Fornecedor = fkFornecedor; Nome_Fornecedor = nomeFornecedor;
            FK_AlunoFornecedor = fkAlunoFornecedor; FK_PessoalFornecedor = fkPessoalFornecedor; Valor_TotalSemIva = valorTotalSemIva;
            Valor_Iva = valorIva; Valor_TotalComIva = valorTotalComIva; FK_Folio = fkFolio; Numero_Folio = numeroFolio;
            Numero_FonteFinanc = numeroFonteFinanc; FK_ClassificacaoEconomica = fkClassificacaoEconomica;
            Classificacao_Economica = classificacaoEconomica; Fk_Cliente = fkCliente; NumAutorizacao = numAutorizacao;
            Data_AutorizacaoPag = dataAutorizacaoPag; Data_Pagamento = dataPagamento; FK_FolhaCofre = fkFolhaCofre;
            CentrosCusto = centrosCusto; _ExtraOrcamental = extraOrcamental; _FKEncargoEstornado = fkEncargoEstornado;
            FKEncargoSASE = fkEncargoSASE; _KeyEncargoSimplificado = keyEncargoSimplificado; GuiaExtraOrc = guiaExtraOrc;
        }

        /// <summary>A guia de uma operação extraorçamental do compromisso.</summary>
        public class DTOEncargoGuiaExtraOrc
        {
            public DTOEncargoGuiaExtraOrc(string numero, string data, string conta, string descricao, string entidade,
                string nif, string observacoes, List<Rubricas> rubricas) { }

            public class Rubricas { }
        }
    }

    /// <summary>Um produto de um compromisso: Preco_SemIva é o total da linha sem IVA, Valor_Iva a taxa (fração).</summary>
    public class DTOEncargoProduto
    {
        public int FK_Produto { get; set; }
        public int FK_RelacaoNecessidadesValor { get; set; }
        public string Nome_Produto { get; set; }
        public int FK_Iva { get; set; }
        /// <summary>
        /// A rate of 23% is held as 0.23, so 6.00 without IVA carries 1.38 of IVA; nothing in this
        /// type works that out.
        /// </summary>
        public double Valor_Iva { get; set; }
        public double Quantidade_Requisitada { get; set; }
        public double Preco_SemIva { get; set; }
        public double Valor_TotalComIva { get; set; }

        public DTOEncargoProduto() { }

        public DTOEncargoProduto(int idProduto, int idFornecedor, int idArtigo, int idTipoProduto, string descricao,
            double precoVenda, int idIva, double taxaIva, double quantidade, double totalComIva, bool aRegularizar,
            double precoUnitSemIva, double totalSemIva, int idIvaZero, string ff, int idArtigoCompativeis,
            object dtoArtigoCompativeis, double precoMedioPonderado, bool listaArtigosCompativeis)
        {
            // Keeps seven of the nineteen arguments; FK_RelacaoNecessidadesValor is not among them
            // and stays 0 until set.
            FK_Produto = idProduto; Nome_Produto = descricao; FK_Iva = idIva; Valor_Iva = taxaIva;
            // Preco_SemIva takes totalSemIva, not precoUnitSemIva: three units at 2.00 give 6.00;
            // Valor_TotalComIva is stored as passed, not worked out from that total and the rate.
            Quantidade_Requisitada = quantidade; Valor_TotalComIva = totalComIva; Preco_SemIva = totalSemIva;
        }
    }

    /// <summary>Um centro de custo de um compromisso.</summary>
    public class DTOEncargoCentroCusto
    {
        /// <summary>
        /// Holds only the key of the commitment the cost centre belongs to.
        /// </summary>
        public int FK_Encargo { get; set; }
    }
}
