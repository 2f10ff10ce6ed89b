/*
 * The needs requests (table RelacaoNecessidades) and their lines (table
 * RelacaoNecessidadesValores): numbers, dates, reading and saving with the ledger entries of an
 * authorised request. A request's number and its commitment number are counted per year.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.DALDTOs.DTOContratacaoPublica;

namespace ContabilidadeDAL.DAL
{
    public class RelacaoNecessidadesService
    {
        /// <summary>A chave da RN com este número no ano, ou 0.</summary>
        public int GetPkRelacaoNecessidades(int numero, int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(PK_RelacaoNecessidades), 0) FROM RelacaoNecessidades WHERE Numero_Relacao = @numero AND AnoEconomico = @ano",
                ("@numero", numero), ("@ano", ano)));
        }

        public DTORelacaoNecessidades GetRelacaoNecessidades(int idEscola, int ano, int pkRelacaoNecessidades, bool temAse)
        {
            return DB.Lista("SELECT PK_RelacaoNecessidades, Numero_Relacao, Data_Relacao, FK_Requisitante, Nome_Requisitante, Observacoes, Data_Cabimento, Data_Autorizacao, "
                    + "FK_RelacaoNecessidadesSASE, NumeroCabimento, Encerrada, Medida FROM RelacaoNecessidades WHERE PK_RelacaoNecessidades = @pk AND FK_Escola = @escola AND AnoEconomico = @ano",
                r => new DTORelacaoNecessidades(r.GetInt32(0), r.GetInt32(1), r.GetInt32(1).ToString(CultureInfo.InvariantCulture), r.GetString(2), r.GetInt32(3), r.GetString(4),
                    r.GetString(5), "", "", r.GetString(6), "", r.GetString(7), "", "", "", false, 0d, false, r.GetInt32(8), "", 0, null, r.GetInt32(9), null, r.GetBoolean(10), r.GetInt32(11)),
                ("@pk", pkRelacaoNecessidades), ("@escola", idEscola), ("@ano", ano)).FirstOrDefault();
        }

        /// <summary>As linhas da RN, com o fólio, a fonte de financiamento, a rubrica e o valor de contrato de cada uma.</summary>
        public List<LinhasContratoValoresRN> GetListaRelacaoNecessidadesValoresContrato(DTORelacaoNecessidades rn, bool apenasContrato)
        {
            return DB.Lista("SELECT v.PK_RelacaoNecessidadesValor, v.FK_Produto, v.Nome_Produto, v.Quantidade, v.Valor_Unitario, v.FK_Iva, v.Valor_IVA, v.ValorTotalComIva, "
                    + "v.FK_ClassificacaoEconomica, COALESCE(c.Classificacao_Economica, ''), v.FK_Folio, COALESCE(CAST(f.Tipo_Folio AS TEXT), ''), COALESCE(ff.Num_FonteFinanciamento, ''), "
                    + "COALESCE(a.Num_Atividade, ''), v.Cabimentacao_Aceite, v.Autorizacao_Aceite, v.FK_RDF, v.FK_Requisicao, COALESCE(c.Classif_Alinea, ''), COALESCE(c.Classif_SubAlinea, ''), "
                    + "v.Economato, v.FK_ContratoValor FROM RelacaoNecessidadesValores v LEFT JOIN ClassificacaoEconomica c ON c.PK_ClassificacaoEconomica = v.FK_ClassificacaoEconomica "
                    + "LEFT JOIN Folio f ON f.PK_Folio = v.FK_Folio LEFT JOIN FonteFinanciamento ff ON ff.PK_FonteFinanciamento = f.FK_FonteFinanciamento "
                    + "LEFT JOIN Atividade a ON a.PK_Atividade = f.FK_Atividade WHERE v.FK_RelacaoNecessidades = @rn AND (v.FK_ContratoValor > 0 OR @apenasContrato = 0) "
                    + "ORDER BY v.PK_RelacaoNecessidadesValor",
                r => new LinhasContratoValoresRN(r.GetInt32(21), false, new DTORelacaoNecessidadesValor(r.GetInt32(0), r.GetInt32(1), r.GetString(2), r.GetDouble(3), r.GetDouble(4),
                    r.GetInt32(5), r.GetString(6), r.GetDouble(7), 0d, r.GetInt32(8), r.GetString(9), r.GetInt32(10), r.GetString(11), "", r.GetString(12), r.GetString(13),
                    r.GetBoolean(14), r.GetBoolean(15), "", "", r.GetInt32(16), r.GetInt32(17), 0, r.GetString(18), r.GetString(19), r.GetBoolean(20), null, DateTime.MinValue, "")),
                ("@rn", rn.PK_RelacaoNecessidades), ("@apenasContrato", apenasContrato));
        }

        /// <summary>
        /// As RNs da escola e ano com linhas autorizadas de produtos do fornecedor que ainda não têm requisição,
        /// cada uma só com essas linhas.
        /// </summary>
        public Dictionary<DTORelacaoNecessidades, List<DTORelacaoNecessidadesValor>> GetRelacaoNecessidadesParaRequisicoes(int idEscola, int ano, int idFornecedor, string filtro)
        {
            var linhas = DB.Lista("SELECT v.FK_RelacaoNecessidades, v.PK_RelacaoNecessidadesValor FROM RelacaoNecessidadesValores v "
                    + "JOIN RelacaoNecessidades r ON r.PK_RelacaoNecessidades = v.FK_RelacaoNecessidades JOIN Produto p ON p.PK_Produto = v.FK_Produto "
                    + "WHERE r.FK_Escola = @escola AND r.AnoEconomico = @ano AND p.FK_Fornecedor = @fornecedor AND v.Autorizacao_Aceite = 1 AND v.FK_Requisicao = 0 "
                    + "ORDER BY r.Numero_Relacao, v.PK_RelacaoNecessidadesValor",
                r => (Rn: r.GetInt32(0), Linha: r.GetInt32(1)), ("@escola", idEscola), ("@ano", ano), ("@fornecedor", idFornecedor));
            var resultado = new Dictionary<DTORelacaoNecessidades, List<DTORelacaoNecessidadesValor>>();
            foreach (var g in linhas.GroupBy(l => l.Rn))
            {
                var rn = GetRelacaoNecessidades(idEscola, ano, g.Key, false);
                var ids = new HashSet<int>(g.Select(l => l.Linha));
                resultado[rn] = GetListaRelacaoNecessidadesValoresContrato(rn, false).Select(l => l.RNValor).Where(v => ids.Contains(v.PK_RelacaoNecessidadesValor)).ToList();
            }
            return resultado;
        }

        /// <summary>O número de cabimento da RN da linha.</summary>
        public int GetNumeroCabimentoPorLinhaProduto(int idLinha)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(r.NumeroCabimento), 0) FROM RelacaoNecessidadesValores v JOIN RelacaoNecessidades r ON r.PK_RelacaoNecessidades = v.FK_RelacaoNecessidades "
                    + "WHERE v.PK_RelacaoNecessidadesValor = @linha", ("@linha", idLinha)));
        }

        /// <summary>As observações da RN da linha, ou null.</summary>
        public string GetObservacoesPorLinhaProduto(int idLinha)
        {
            return (string)DB.Valor("SELECT r.Observacoes FROM RelacaoNecessidadesValores v JOIN RelacaoNecessidades r ON r.PK_RelacaoNecessidades = v.FK_RelacaoNecessidades "
                    + "WHERE v.PK_RelacaoNecessidadesValor = @linha", ("@linha", idLinha));
        }

        /// <summary>Os nomes dos fornecedores dos produtos da RN.</summary>
        public List<string> GetNomesFornecedores(int pkRelacaoNecessidades)
        {
            return DB.Lista("SELECT DISTINCT f.Nome_Fornecedor FROM RelacaoNecessidadesValores v JOIN Produto p ON p.PK_Produto = v.FK_Produto "
                    + "JOIN Fornecedor f ON f.PK_Fornecedor = p.FK_Fornecedor WHERE v.FK_RelacaoNecessidades = @rn",
                r => r.GetString(0), ("@rn", pkRelacaoNecessidades));
        }

        public int GetUltimoNumeroRelacao(int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(Numero_Relacao), 0) FROM RelacaoNecessidades WHERE AnoEconomico = @ano", ("@ano", ano)));
        }

        /// <summary>Se outra RN do ano (que não a de chave pkExcluida) já tem este número.</summary>
        public bool CheckNumeroRelacaoNecessidadesJaExiste(int pkExcluida, int numero, int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM RelacaoNecessidades WHERE Numero_Relacao = @numero AND AnoEconomico = @ano AND PK_RelacaoNecessidades <> @pk",
                ("@numero", numero), ("@ano", ano), ("@pk", pkExcluida))) > 0;
        }

        /// <summary>A data de uma RN nova: hoje, posto dentro do ano civil (o último dia de um ano que já passou, o primeiro de um que vem).</summary>
        public DateTime GetUltimaDataValidaParaRN(int idEscola, int ano)
        {
            var anoCivil = UtilService.GetAnoCivilCorreto(ano);
            return DateTime.Today.Year > anoCivil ? new DateTime(anoCivil, 12, 31) : DateTime.Today.Year < anoCivil ? new DateTime(anoCivil, 1, 1) : DateTime.Today;
        }

        public int GetUltimoNumeroCabimento(int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(NumeroCabimento), 0) FROM RelacaoNecessidades WHERE AnoEconomico = @ano", ("@ano", ano)));
        }

        /// <summary>Se outra RN do ano (que não a de chave pkExcluida) já usa este número de cabimento.</summary>
        public bool CheckNumeroCabimentoJaExiste(int ano, int pkExcluida, int idFornecedor, int numeroCabimento)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM RelacaoNecessidades WHERE NumeroCabimento = @numero AND AnoEconomico = @ano AND PK_RelacaoNecessidades <> @pk",
                ("@numero", numeroCabimento), ("@ano", ano), ("@pk", pkExcluida))) > 0;
        }

        /// <summary>
        /// Cria a RN (chave 0) com as suas linhas, ou grava as datas, o número de cabimento e o estado das linhas de
        /// uma que já existe. Lançamentos não vazios substituem os que a RN tinha. Devolve a chave da RN.
        /// </summary>
        public int SaveRelacaoNecessidades(int idEscola, int ano, DTORelacaoNecessidades rn, List<LinhasContratoValoresRN> linhas, List<DTOLancamentoContaPOC> lancamentos)
        {
            int id = Convert.ToInt32(DB.Valor(rn.PK_RelacaoNecessidades == 0
                    ? "INSERT INTO RelacaoNecessidades (FK_Escola, AnoEconomico, Numero_Relacao, Data_Relacao, FK_Requisitante, Nome_Requisitante, Observacoes, NumeroCabimento, Data_Cabimento, Data_Autorizacao, Medida) "
                        + "VALUES (@escola, @ano, @numero, @data, @requisitante, @nome, @observacoes, @cabimento, @dataCabimento, @dataAutorizacao, @medida); SELECT last_insert_rowid()"
                    : "UPDATE RelacaoNecessidades SET NumeroCabimento = @cabimento, Data_Cabimento = @dataCabimento, Data_Autorizacao = @dataAutorizacao WHERE PK_RelacaoNecessidades = @pk; SELECT @pk",
                ("@pk", rn.PK_RelacaoNecessidades), ("@escola", idEscola), ("@ano", ano), ("@numero", rn.Numero_Relacao), ("@data", rn.Data_Relacao), ("@requisitante", rn.FK_Requisitante),
                ("@nome", rn.Nome_Requisitante ?? ""), ("@observacoes", rn.Observacoes ?? ""), ("@cabimento", rn.NumeroCabimento), ("@dataCabimento", rn.Data_Cabimento ?? ""),
                ("@dataAutorizacao", rn.Data_Autorizacao ?? ""), ("@medida", rn.Medida)));
            rn.PK_RelacaoNecessidades = id;
            foreach (var v in linhas.Select(l => l.RNValor))
            {
                v.PK_RelacaoNecessidadesValor = Convert.ToInt32(DB.Valor(v.PK_RelacaoNecessidadesValor == 0
                        ? "INSERT INTO RelacaoNecessidadesValores (FK_RelacaoNecessidades, FK_Produto, Nome_Produto, Quantidade, Valor_Unitario, FK_Iva, Valor_IVA, ValorTotalComIva, FK_Folio, "
                            + "FK_ClassificacaoEconomica, Cabimentacao_Aceite, Autorizacao_Aceite) VALUES (@rn, @produto, @nome, @quantidade, @preco, @iva, @valorIva, @total, @folio, @classificacao, "
                            + "@cabimentada, @autorizada); SELECT last_insert_rowid()"
                        : "UPDATE RelacaoNecessidadesValores SET Cabimentacao_Aceite = @cabimentada, Autorizacao_Aceite = @autorizada WHERE PK_RelacaoNecessidadesValor = @pk; SELECT @pk",
                    ("@pk", v.PK_RelacaoNecessidadesValor), ("@rn", id), ("@produto", v.FK_Produto), ("@nome", v.Nome_Produto ?? ""), ("@quantidade", v.Quantidade_Necessaria),
                    ("@preco", v.Valor_Unitario), ("@iva", v.FK_Iva), ("@valorIva", v.Valor_IVA ?? ""), ("@total", v.ValorTotal_ComIva), ("@folio", v.FK_Folio),
                    ("@classificacao", v.FK_ClassificacaoEconomica), ("@cabimentada", v.Cabimentacao_Aceite), ("@autorizada", v.Autorizacao_Aceite)));
            }
            if (lancamentos != null && lancamentos.Count > 0)
            {
                DB.Valor("DELETE FROM LancamentoConta WHERE FK_RelacaoNecessidades = @rn", ("@rn", id));
                foreach (var l in lancamentos)
                    l._PKLancamentoConta = SNCOrcamentoService.GravarLancamento(idEscola, ano, l, l._FKOrcamentoLinha, id);
            }
            return id;
        }

        /// <summary>
        /// A RN de um compromisso simplificado: com o número seguinte, cabimentada e autorizada na data da
        /// requisição; um produto novo (chave 0) fica criado como produto da escola, com código interno. A RN tem
        /// uma linha por produto na rubrica e fólio dados, e os seus lançamentos; cada produto fica
        /// ligado à sua linha. O número de cabimento é o fixo do fornecedor, quando o há, ou o seguinte.
        /// </summary>
        public void CreateRelacaoNecessidadesEncargoSimplificado(List<DTOEncargoProduto> produtos, List<DTOLancamentoContaPOC> lancamentos, int idClassificacao,
            int idFolio, int idRequisitante, DateTime dataRequisicao, int idEscola, int ano, string logIP, int? numeroCabimentoFixo)
        {
            string data = dataRequisicao.ToString("dd-MM-yyyy");
            foreach (var p in produtos.Where(p => p.FK_Produto == 0))
                p.FK_Produto = Convert.ToInt32(DB.Valor("INSERT INTO Produto (FK_Fornecedor, Nome_Produto, FK_IVA, CodigoInternoEscola) "
                        + "VALUES (0, @nome, @iva, (SELECT COALESCE(MAX(PK_Produto), 0) + 1 FROM Produto)); SELECT last_insert_rowid()",
                    ("@nome", p.Nome_Produto ?? ""), ("@iva", p.FK_Iva)));
            var nome = (string)DB.Valor("SELECT Nome_Requisitante FROM Requisitante WHERE PK_Requisitante = @requisitante", ("@requisitante", idRequisitante)) ?? "";
            var rn = new DTORelacaoNecessidades(0, GetUltimoNumeroRelacao(ano) + 1, "", data, idRequisitante, nome, "", "", "", data, "", data,
                "", "", "", false, 0, false, 0, "", 0, null, numeroCabimentoFixo ?? GetUltimoNumeroCabimento(ano) + 1, null, false, 0);
            var linhas = produtos.Select(p => new LinhasContratoValoresRN(0, false, new DTORelacaoNecessidadesValor(0, p.FK_Produto, p.Nome_Produto, p.Quantidade_Requisitada,
                p.Quantidade_Requisitada == 0 ? 0 : p.Preco_SemIva / p.Quantidade_Requisitada, p.FK_Iva, "", p.Valor_TotalComIva, 0, idClassificacao, "", idFolio, "", "", "", "",
                true, true, "", "", 0, 0, 0, "", "", false, null, DateTime.MinValue, ""))).ToList();
            SaveRelacaoNecessidades(idEscola, ano, rn, linhas, lancamentos);
            for (int i = 0; i < produtos.Count; i++)
                produtos[i].FK_RelacaoNecessidadesValor = linhas[i].RNValor.PK_RelacaoNecessidadesValor;
        }

        /// <summary>O orçamentado da rubrica do fólio e o que já tem cabimentado (os lançamentos da 025 à 028).</summary>
        public Tuple<double, double> GetValorCabimentoFolioDisponivel(int idEscola, int ano, int idFolio, int idClassificacao, int ultimaRelacao, bool temAse)
        {
            var orcamento = new OrcamentoService();
            int linha = orcamento.GetPKOrcamentoLinha(idEscola, ano, idFolio, idClassificacao);
            return Tuple.Create(orcamento.GetValorOrcamentado(linha), OrcamentoService.SaldoContas(linha, "025", "028"));
        }
    }
}
