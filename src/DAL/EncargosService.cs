/*
 * The commitments (table Encargo) and their products (EncargoProduto): the last commitment,
 * requisition and RDF numbers and dates of the year, the checks on numbers and dates, the
 * commitment's state, and its save. Dates are kept as yyyy-MM-dd and given in the DTO as
 * dd-MM-yyyy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    public class EncargosService
    {
        /// <summary>O maior número de compromisso da escola no ano e a sua data ("" e 0 quando não há).</summary>
        public DTOEncargo GetUltimoNumeroData_Compromisso(int idEscola, int ano, bool temAse)
        {
            return DB.Lista("SELECT NumeroCompromisso, COALESCE(DataCompromisso, '') FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano ORDER BY NumeroCompromisso DESC, PK_Encargo DESC LIMIT 1",
                r => new DTOEncargo { Numero_Compromisso = r.GetInt32(0), Data_Compromisso = r.GetString(1) },
                ("@escola", idEscola), ("@ano", ano)).FirstOrDefault() ?? new DTOEncargo { Data_Compromisso = "" };
        }

        /// <summary>A data do último compromisso num mês por bloquear, ou hoje quando não há.</summary>
        public DateTime GetUltimDataCompromissoMesNaoBloqueado(int idEscola, int ano, DateTime data, bool temAse)
        {
            var ultima = (string)DB.Valor("SELECT MAX(e.DataCompromisso) FROM Encargo e WHERE e.FK_Escola = @escola AND e.AnoEconomico = @ano AND e.DataCompromisso <= @data "
                    + "AND NOT EXISTS (SELECT 1 FROM MesBloqueado m WHERE m.FK_Escola = e.FK_Escola AND m.Ano = e.AnoEconomico AND m.Mes = CAST(substr(e.DataCompromisso, 6, 2) AS INTEGER))",
                ("@escola", idEscola), ("@ano", ano), ("@data", data.ToString("yyyy-MM-dd")));
            return ultima == null ? DateTime.Today : UtilService.CDateMinha(ultima);
        }

        /// <summary>A data da última requisição do ano, ou 01/01/1900 quando não há.</summary>
        public DateTime GetUltimaDataRequisicao(int ano, bool temAse)
        {
            var ultima = (string)DB.Valor("SELECT MAX(DataRequisicao) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRequisicao > 0", ("@ano", ano));
            return ultima == null ? new DateTime(1900, 1, 1) : UtilService.CDateMinha(ultima);
        }

        public int GetUltimoNumeroRequisicao(int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(NumeroRequisicao), 0) FROM Encargo WHERE AnoEconomico = @ano", ("@ano", ano)));
        }

        public bool CheckNumeroRequisicaoJaExiste(int ano, int numero)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRequisicao = @numero", ("@ano", ano), ("@numero", numero))) > 0;
        }

        /// <summary>Se há um compromisso com este número de outro fornecedor.</summary>
        public bool CheckMesmoCompromissoFornecDiferente(int idEscola, int ano, int numero, int idFornecedor)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano AND NumeroCompromisso = @numero AND FK_Fornecedor <> @fornecedor",
                ("@escola", idEscola), ("@ano", ano), ("@numero", numero), ("@fornecedor", idFornecedor))) > 0;
        }

        /// <summary>
        /// Uma requisição nova (data dd-MM-yyyy) cuja data não é anterior à de nenhuma requisição de número
        /// menor no ano.
        /// </summary>
        public bool CheckDataRequisicaoValida(int idEscola, int ano, int numeroRequisicao, string data)
        {
            return !CheckNumeroRequisicaoJaExiste(ano, numeroRequisicao)
                && Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRequisicao BETWEEN 1 AND @numero - 1 AND DataRequisicao > @data",
                    ("@ano", ano), ("@numero", numeroRequisicao), ("@data", UtilService.CDateMinha(data).ToString("yyyy-MM-dd")))) == 0;
        }

        private const string SelecaoEncargo = "SELECT e.PK_Encargo, e.NumeroCompromisso, e.DataCompromisso, e.NumeroRequisicao, e.DataRequisicao, e.NumeroRDF, e.DataRDF, e.NumeroFatura, e.DataFatura, "
            + "e.FK_Fornecedor, COALESCE(f.Nome_Fornecedor, ''), e.ValorTotalSemIva, e.ValorIva, e.ValorTotalComIva, e.FK_Folio, COALESCE(fo.Tipo_Folio, 0), COALESCE(ff.Num_FonteFinanciamento, ''), "
            + "e.FK_ClassificacaoEconomica, e.DataAutorizacaoPagam, e.NumAutorizacao, e.DataPagamento, COALESCE(e.FK_FolhaCofre, 0), e.FK_EncargoSASE, e.ExtraOrcamental, e.FK_EncargoEstornado, e.KeyEncargoSimplificado "
            + "FROM Encargo e LEFT JOIN Fornecedor f ON f.PK_Fornecedor = e.FK_Fornecedor LEFT JOIN Folio fo ON fo.PK_Folio = e.FK_Folio "
            + "LEFT JOIN FonteFinanciamento ff ON ff.PK_FonteFinanciamento = fo.FK_FonteFinanciamento ";

        /// <summary>O compromisso pela sua chave, ou null.</summary>
        public DTOEncargo GetEncargo(int pkEncargo)
        {
            return DB.Lista(SelecaoEncargo + "WHERE e.PK_Encargo = @pk", r => new DTOEncargo
            {
                PK_Encargo = r.GetInt32(0), Numero_Compromisso = r.GetInt32(1), Data_Compromisso = Ecra(r, 2), Numero_Requisicao = r.GetInt32(3),
                Data_Requisicao = Ecra(r, 4), Numero_RDF = r.GetInt32(5), Data_RDF = Ecra(r, 6), Numero_Fatura = r.GetString(7), Data_Fatura = Ecra(r, 8),
                FK_Fornecedor = r.GetInt32(9), Nome_Fornecedor = r.GetString(10), Valor_TotalSemIva = r.GetDouble(11), Valor_Iva = r.GetDouble(12),
                Valor_TotalComIva = r.GetDouble(13), FK_Folio = r.GetInt32(14), Numero_Folio = r.GetValue(15).ToString(), Numero_FonteFinanc = r.GetString(16),
                FK_ClassificacaoEconomica = r.GetInt32(17), Data_AutorizacaoPag = Ecra(r, 18), NumAutorizacao = r.GetInt32(19), Data_Pagamento = Ecra(r, 20),
                FK_FolhaCofre = r.GetInt32(21), FKEncargoSASE = r.GetInt32(22), _ExtraOrcamental = r.GetBoolean(23), _FKEncargoEstornado = r.GetInt32(24),
                _KeyEncargoSimplificado = r.GetString(25)
            }, ("@pk", pkEncargo)).FirstOrDefault();
        }

        public List<DTOEncargoProduto> GetProdutosEncargo(int pkEncargo)
        {
            return DB.Lista("SELECT FK_Produto, FK_RelacaoNecessidadesValor, Nome_Produto, FK_Iva, TaxaIva, Quantidade, TotalSemIva, TotalComIva FROM EncargoProduto WHERE FK_Encargo = @pk ORDER BY PK_EncargoProduto",
                r => new DTOEncargoProduto
                {
                    FK_Produto = r.GetInt32(0), FK_RelacaoNecessidadesValor = r.GetInt32(1), Nome_Produto = r.GetString(2), FK_Iva = r.GetInt32(3),
                    Valor_Iva = r.GetDouble(4), Quantidade_Requisitada = r.GetDouble(5), Preco_SemIva = r.GetDouble(6), Valor_TotalComIva = r.GetDouble(7)
                }, ("@pk", pkEncargo));
        }

        /// <summary>
        /// Grava o compromisso: um novo (chave 0) com os seus produtos, que ficam requisitados nas linhas
        /// da RN de onde vêm; num que existe, os dados do cabeçalho. Devolve a chave.
        /// </summary>
        public int SaveEncargo(DTOEncargo e, List<DTOEncargoProduto> produtos, List<DTOEncargoCentroCusto> centrosCusto, int idEscola, int ano, object transacao, string logIP)
        {
            var valores = new (string, object)[]
            {
                ("@pk", e.PK_Encargo), ("@escola", idEscola), ("@ano", ano), ("@fornecedor", e.FK_Fornecedor), ("@compromisso", e.Numero_Compromisso),
                ("@dataCompromisso", Base(e.Data_Compromisso)), ("@requisicao", e.Numero_Requisicao), ("@dataRequisicao", Base(e.Data_Requisicao)),
                ("@rdf", e.Numero_RDF), ("@dataRDF", Base(e.Data_RDF)), ("@fatura", e.Numero_Fatura ?? ""), ("@dataFatura", Base(e.Data_Fatura)),
                ("@semIva", e.Valor_TotalSemIva), ("@iva", e.Valor_Iva), ("@comIva", e.Valor_TotalComIva), ("@folio", e.FK_Folio),
                ("@classificacao", e.FK_ClassificacaoEconomica), ("@sase", e.FKEncargoSASE), ("@extra", e._ExtraOrcamental), ("@chave", e._KeyEncargoSimplificado ?? "")
            };
            if (e.PK_Encargo > 0)
            {
                DB.Valor("UPDATE Encargo SET FK_Fornecedor = @fornecedor, NumeroCompromisso = @compromisso, DataCompromisso = @dataCompromisso, NumeroRequisicao = @requisicao, "
                    + "DataRequisicao = @dataRequisicao, NumeroRDF = @rdf, DataRDF = @dataRDF, NumeroFatura = @fatura, DataFatura = @dataFatura, ValorTotalSemIva = @semIva, "
                    + "ValorIva = @iva, ValorTotalComIva = @comIva, FK_Folio = @folio, FK_ClassificacaoEconomica = @classificacao WHERE PK_Encargo = @pk", valores);
                return e.PK_Encargo;
            }
            e.PK_Encargo = Convert.ToInt32(DB.Valor("INSERT INTO Encargo (FK_Escola, AnoEconomico, FK_Fornecedor, NumeroCompromisso, DataCompromisso, NumeroRequisicao, DataRequisicao, NumeroRDF, DataRDF, "
                    + "NumeroFatura, DataFatura, ValorTotalSemIva, ValorIva, ValorTotalComIva, FK_Folio, FK_ClassificacaoEconomica, FK_EncargoSASE, ExtraOrcamental, KeyEncargoSimplificado) "
                    + "VALUES (@escola, @ano, @fornecedor, @compromisso, @dataCompromisso, @requisicao, @dataRequisicao, @rdf, @dataRDF, @fatura, @dataFatura, @semIva, @iva, @comIva, "
                    + "@folio, @classificacao, @sase, @extra, @chave); SELECT last_insert_rowid()", valores));
            foreach (var p in produtos)
            {
                DB.Valor("INSERT INTO EncargoProduto (FK_Encargo, FK_Produto, FK_RelacaoNecessidadesValor, Nome_Produto, FK_Iva, TaxaIva, Quantidade, TotalSemIva, TotalComIva) "
                        + "VALUES (@encargo, @produto, @linha, @nome, @iva, @taxa, @quantidade, @semIva, @comIva)",
                    ("@encargo", e.PK_Encargo), ("@produto", p.FK_Produto), ("@linha", p.FK_RelacaoNecessidadesValor), ("@nome", p.Nome_Produto ?? ""), ("@iva", p.FK_Iva),
                    ("@taxa", p.Valor_Iva), ("@quantidade", p.Quantidade_Requisitada), ("@semIva", p.Preco_SemIva), ("@comIva", p.Valor_TotalComIva));
                if (p.FK_RelacaoNecessidadesValor > 0)
                    DB.Valor("UPDATE RelacaoNecessidadesValores SET FK_Requisicao = @encargo WHERE PK_RelacaoNecessidadesValor = @linha",
                        ("@encargo", e.PK_Encargo), ("@linha", p.FK_RelacaoNecessidadesValor));
            }
            return e.PK_Encargo;
        }

        public int GetUltimoNumeroRDF(int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(NumeroRDF), 0) FROM Encargo WHERE AnoEconomico = @ano", ("@ano", ano)));
        }

        /// <summary>Se outro compromisso do ano (que não idCompromisso) já tem este número de RDF.</summary>
        public bool CheckNumeroRDFJaExiste(int ano, int numero, int idCompromisso)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRDF = @numero AND PK_Encargo <> @pk",
                ("@ano", ano), ("@numero", numero), ("@pk", idCompromisso))) > 0;
        }

        /// <summary>A data do último RDF da escola no ano, ou DateTime.MinValue.</summary>
        public DateTime GetUltimaDataValidaParaDataRDF(int ano, int idEscola, bool temAse)
        {
            var ultima = (string)DB.Valor("SELECT MAX(DataRDF) FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano AND NumeroRDF > 0", ("@escola", idEscola), ("@ano", ano));
            return ultima == null ? DateTime.MinValue : UtilService.CDateMinha(ultima);
        }

        /// <summary>A data (dd-MM-yyyy) de um RDF não é anterior à de nenhum RDF de número menor no ano.</summary>
        public bool CheckDataRDFValida(int idEscola, int ano, int numero, string data)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano AND NumeroRDF BETWEEN 1 AND @numero - 1 AND DataRDF > @data",
                ("@escola", idEscola), ("@ano", ano), ("@numero", numero), ("@data", UtilService.CDateMinha(data).ToString("yyyy-MM-dd")))) == 0;
        }

        /// <summary>A retenção de IRS do compromisso, ou null.</summary>
        public DTOEncargoIRS GetEncargoIRSTipoB(int pkEncargo, int tipo)
        {
            return DB.Lista("SELECT PK_EncargoIRS FROM EncargoIRS WHERE FK_Encargo = @pk", r => new DTOEncargoIRS { PK_EncargoIRS = r.GetInt32(0) }, ("@pk", pkEncargo)).FirstOrDefault();
        }

        /// <summary>As RN de onde vêm os produtos do compromisso.</summary>
        public List<int> GetLstIdRelacaoNecAssociada(int pkEncargo)
        {
            return DB.Lista("SELECT DISTINCT v.FK_RelacaoNecessidades FROM EncargoProduto p JOIN RelacaoNecessidadesValores v ON v.PK_RelacaoNecessidadesValor = p.FK_RelacaoNecessidadesValor WHERE p.FK_Encargo = @pk",
                r => r.GetInt32(0), ("@pk", pkEncargo));
        }

        /// <summary>Se o compromisso está pago numa folha de cofre.</summary>
        public bool CheckCompromissoPagoFolhaCofre(int pkEncargo)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE PK_Encargo = @pk AND (FK_FolhaCofre > 0 OR DataPagamento IS NOT NULL)", ("@pk", pkEncargo))) > 0;
        }

        /// <summary>Um compromisso está anulado quando os seus lançamentos de compromisso na 026 foram anulados (o saldo é zero).</summary>
        public bool checkCompromissoAnulado(int ano, int pkEncargo, int fkEncargoSase, int numeroRDF, int numeroRequisicao, double valor, bool extraOrcamental)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM LancamentoConta WHERE FK_Encargo = @pk AND ContaPOC LIKE '026%' AND CodigoTipoLancamento = 'COMP' HAVING COUNT(*) > 0 AND ROUND(SUM(ValorDebito - ValorCredito), 2) = 0",
                ("@pk", pkEncargo)) ?? 0) > 0;
        }

        public List<DTOEncargoCentroCusto> GetCentroCustosEncargo(int pkEncargo, bool detalhe)
        {
            return DB.Lista("SELECT FK_Encargo FROM EncargoCentroCusto WHERE FK_Encargo = @pk", r => new DTOEncargoCentroCusto { FK_Encargo = r.GetInt32(0) }, ("@pk", pkEncargo));
        }

        /// <summary>Os compromissos da escola no ano com RDF e por pagar (sem folha do cofre).</summary>
        public List<DTOEncargo> GetEncargosParaAutorizarPagamento(int idEscola, int ano, bool temAse)
        {
            return Encargos("NumeroRDF > 0 AND FK_FolhaCofre = 0 AND DataPagamento IS NULL", ("@escola", idEscola), ("@ano", ano));
        }

        private const string PorPagar = "NumeroRDF > 0 AND DataAutorizacaoPagam IS NOT NULL AND FK_FolhaCofre = 0 AND DataPagamento IS NULL";

        /// <summary>Os compromissos com o pagamento autorizado e por pagar.</summary>
        public List<DTOEncargo> GetEncargosParaPagamento(int idEscola, int ano, bool temAse)
        {
            return Encargos(PorPagar, ("@escola", idEscola), ("@ano", ano));
        }

        /// <summary>Os compromissos do fornecedor com o pagamento autorizado e por pagar.</summary>
        public List<DTOEncargo> GetEncargosParaPagamentoDoFornecedor(int idEscola, int ano, int idFornecedor, string nome, bool temAse)
        {
            return Encargos(PorPagar + " AND FK_Fornecedor = @fornecedor",
                ("@escola", idEscola), ("@ano", ano), ("@fornecedor", idFornecedor));
        }

        public int GetUltimoNumeroAutorizacaoEncargo(int idEscola, int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(NumAutorizacao), 0) FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano", ("@escola", idEscola), ("@ano", ano)));
        }

        /// <summary>
        /// A data de autorização do pagamento (dd-MM-yyyy) nos compromissos do lote; os que ainda não têm
        /// número de autorização ficam com o seguinte do ano.
        /// </summary>
        public void UpdateDataAutorizacaoPagamento(int idEscola, string data, List<DTOEncargo> lote, int ano, string logIP)
        {
            int numero = GetUltimoNumeroAutorizacaoEncargo(idEscola, ano) + 1;
            foreach (var e in lote)
                DB.Valor("UPDATE Encargo SET DataAutorizacaoPagam = @data, NumAutorizacao = CASE WHEN NumAutorizacao > 0 THEN NumAutorizacao ELSE @numero END WHERE PK_Encargo = @pk",
                    ("@data", Base(data)), ("@numero", numero), ("@pk", e.PK_Encargo));
        }

        /// <summary>Se o compromisso ainda tem este número de RDF.</summary>
        public bool CheckCompromissoMantemNumeroRDF(int pkEncargo, int numeroRDF)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Encargo WHERE PK_Encargo = @pk AND NumeroRDF = @rdf", ("@pk", pkEncargo), ("@rdf", numeroRDF))) > 0;
        }

        private List<DTOEncargo> Encargos(string condicao, params (string, object)[] parametros)
        {
            return DB.Lista("SELECT PK_Encargo FROM Encargo WHERE FK_Escola = @escola AND AnoEconomico = @ano AND " + condicao + " ORDER BY NumeroRDF, PK_Encargo",
                r => r.GetInt32(0), parametros).Select(GetEncargo).ToList();
        }

        private static string Ecra(Microsoft.Data.Sqlite.SqliteDataReader r, int coluna)
        {
            return r.IsDBNull(coluna) || r.GetString(coluna) == "" ? "" : UtilService.CDateMinha(r.GetString(coluna)).ToString("dd-MM-yyyy");
        }

        private static object Base(string data)
        {
            return string.IsNullOrWhiteSpace(data) ? null : UtilService.CDateMinha(data).ToString("yyyy-MM-dd");
        }
    }

    public class EncargosServiceNew
    {
        /// <summary>
        /// Uma requisição que já existe tem de manter a sua data: diz se a data (dd-MM-yyyy) é essa, e qual é;
        /// para uma requisição que não existe, (false, "").
        /// </summary>
        public Tuple<bool, string> checkDataRequisicaoValida_MesBloq(int idEscola, int ano, int pkEncargo, int numeroRequisicao, string data)
        {
            var original = (string)DB.Valor("SELECT MIN(DataRequisicao) FROM Encargo WHERE AnoEconomico = @ano AND NumeroRequisicao = @numero AND PK_Encargo <> @pk",
                ("@ano", ano), ("@numero", numeroRequisicao), ("@pk", pkEncargo));
            if (original == null) return Tuple.Create(false, "");
            var dataOriginal = UtilService.CDateMinha(original);
            return Tuple.Create(dataOriginal == UtilService.CDateMinha(data), dataOriginal.ToString("dd-MM-yyyy"));
        }

        /// <summary>Regista um compromisso gravado com um número fora da sequência.</summary>
        public void SaveLogNumeroCompromisso(int ano, int pkEncargo, int tipo, int ultimoNumero, int numero, string logIP)
        {
            new UtilService().SaveRegistoLOG(ano, "NUMERO COMPROMISSO", "Compromisso nº " + numero + " gravado depois do nº " + ultimoNumero, "Encargo " + pkEncargo, logIP);
        }
    }
}
