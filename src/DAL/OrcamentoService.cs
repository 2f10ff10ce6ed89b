/*
 * The expense budgets of the budget sheets and their lines (tables OrcamentoDespesa and
 * OrcamentoDespesaLinha). A line's committed amount (cabimentos) is the balance of its entries
 * on the 025 to 028 accounts (débitos − créditos) within the dates asked, as a cabimento moves on
 * to 026 (compromissos), 027 (obrigações) and 028 (pagamentos); its assumed commitments
 * (encargos assumidos) that of the 027 and 028 accounts: the documents already processed, so a
 * commitment still waiting for its RDF does not count against its own RDF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core.Shared;

namespace ContabilidadeDAL.DAL
{
    public class OrcamentoService
    {
        private const string SelecaoOrcamento = "SELECT o.PK_Orcamento, f.PK_Folio, f.Tipo_Folio, f.Descricao_Folio, f.FK_FonteFinanciamento, ff.Num_FonteFinanciamento, f.FK_Atividade, a.Num_Atividade "
                    + "FROM OrcamentoDespesa o JOIN Folio f ON f.PK_Folio = o.FK_Folio JOIN FonteFinanciamento ff ON ff.PK_FonteFinanciamento = f.FK_FonteFinanciamento "
                    + "JOIN Atividade a ON a.PK_Atividade = f.FK_Atividade ";

        public List<DTOOrcamento> GetOrcamentosDespesa(int idEscola, int ano)
        {
            return DB.Lista(SelecaoOrcamento + "WHERE o.FK_Escola = @escola AND o.Ano = @ano ORDER BY f.Tipo_Folio", LerOrcamento, ("@escola", idEscola), ("@ano", ano));
        }

        /// <summary>O orçamento de despesa pela sua chave, ou null.</summary>
        public DTOOrcamento GetOrcamentosDespesa(int pkOrcamento)
        {
            return DB.Lista(SelecaoOrcamento + "WHERE o.PK_Orcamento = @orcamento", LerOrcamento, ("@orcamento", pkOrcamento)).FirstOrDefault();
        }

        /// <summary>A chave do orçamento de despesa do fólio no ano, ou 0.</summary>
        public int GetPKOrcamentosDespesa(int idEscola, int ano, int idFolio)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(PK_Orcamento), 0) FROM OrcamentoDespesa WHERE FK_Escola = @escola AND Ano = @ano AND FK_Folio = @folio",
                ("@escola", idEscola), ("@ano", ano), ("@folio", idFolio)));
        }

        /// <summary>A chave da linha do orçamento do fólio e rubrica no ano, ou 0.</summary>
        public int GetPKOrcamentoLinha(int idEscola, int ano, int idFolio, int idClassificacao)
        {
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(l.PK_OrcamentoLinha), 0) FROM OrcamentoDespesaLinha l JOIN OrcamentoDespesa o ON o.PK_Orcamento = l.FK_Orcamento "
                    + "WHERE o.FK_Escola = @escola AND o.Ano = @ano AND o.FK_Folio = @folio AND l.FK_ClassificacaoEconomica = @classificacao",
                ("@escola", idEscola), ("@ano", ano), ("@folio", idFolio), ("@classificacao", idClassificacao)));
        }

        /// <summary>
        /// Null quando a rubrica do fólio tem, do orçamentado, por assumir em documentos (027 e 028) o
        /// valor pedido; senão, a mensagem.
        /// </summary>
        public string CheckOrcamentoDisponivelParaEncargos(int idEscola, int ano, int idFolio, int idClassificacao, double valor, bool temAse)
        {
            int linha = GetPKOrcamentoLinha(idEscola, ano, idFolio, idClassificacao);
            double disponivel = GetValorOrcamentado(linha) - SaldoContas(linha, "027", "028");
            return UtilService.Arredonda(valor, 2) > UtilService.Arredonda(disponivel, 2) ? "Não existe disponibilidade orçamental na rubrica para este valor." : null;
        }

        /// <summary>O orçamentado da linha do orçamento; 0 sem linha.</summary>
        public double GetValorOrcamentado(int idOrcamentoLinha)
        {
            return Convert.ToDouble(DB.Valor("SELECT COALESCE(SUM(Valor_Orcamentado), 0) FROM OrcamentoDespesaLinha WHERE PK_OrcamentoLinha = @linha", ("@linha", idOrcamentoLinha)));
        }

        /// <summary>O saldo (débitos − créditos) dos lançamentos da linha nas contas orçamentais de «de» a «ate» (três algarismos).</summary>
        public static double SaldoContas(int idOrcamentoLinha, string de, string ate)
        {
            return Convert.ToDouble(DB.Valor("SELECT COALESCE(SUM(ValorDebito - ValorCredito), 0) FROM LancamentoConta WHERE FK_OrcamentoLinha = @linha AND substr(ContaPOC, 1, 3) BETWEEN @de AND @ate",
                ("@linha", idOrcamentoLinha), ("@de", de), ("@ate", ate)));
        }

        private static DTOOrcamento LerOrcamento(Microsoft.Data.Sqlite.SqliteDataReader r)
        {
            return new DTOOrcamento
                {
                    PK_Orcamento = r.GetInt32(0), _FKFolio = r.GetInt32(1), _NumFolio = r.GetInt32(2), _DescricaoFolio = r.GetString(3),
                    fk_FonteFinanciamento = r.GetInt32(4), Num_FonteFinanciamento = r.GetString(5), FK_Atividade = r.GetInt32(6), Num_Atividade = r.GetString(7)
                };
        }

        /// <summary>
        /// As linhas do orçamento agrupadas pelo capítulo da classificação; idClassificacao maior
        /// que zero deixa só essa rubrica. Os restantes parâmetros não mudam esta leitura.
        /// </summary>
        public Dictionary<string, List<DTOOrcamentoLinha>> GetOrcamentosDespesaLinhas(int idEscola, DTOOrcamento orcamento, int ano, DateTime dataDe, DateTime dataAte,
            bool detalhe, bool temAse, int idClassificacao, List<int> classificacoes = null, DataTable tabela = null, ProgressReporter progresso = null, bool recalcular = false)
        {
            var linhas = DB.Lista("SELECT l.PK_OrcamentoLinha, c.PK_ClassificacaoEconomica, c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, c.Classif_Descricao, l.Valor_Orcamentado, "
                    + "(SELECT COALESCE(SUM(m.ValorDebito - m.ValorCredito), 0) FROM LancamentoConta m WHERE m.FK_OrcamentoLinha = l.PK_OrcamentoLinha AND substr(m.ContaPOC, 1, 3) BETWEEN '025' AND '028' AND m.Data BETWEEN @de AND @ate), "
                    + "(SELECT COALESCE(SUM(m.ValorCredito - m.ValorDebito), 0) FROM LancamentoConta m WHERE m.FK_OrcamentoLinha = l.PK_OrcamentoLinha AND m.ContaPOC LIKE '021%'), "
                    + "(SELECT COALESCE(SUM(m.ValorDebito - m.ValorCredito), 0) FROM LancamentoConta m WHERE m.FK_OrcamentoLinha = l.PK_OrcamentoLinha AND substr(m.ContaPOC, 1, 3) BETWEEN '027' AND '028' AND m.Data BETWEEN @de AND @ate) "
                    + "FROM OrcamentoDespesaLinha l JOIN OrcamentoDespesa o ON o.PK_Orcamento = l.FK_Orcamento JOIN ClassificacaoEconomica c ON c.PK_ClassificacaoEconomica = l.FK_ClassificacaoEconomica "
                    + "WHERE o.PK_Orcamento = @orcamento AND o.FK_Escola = @escola AND o.Ano = @ano AND (@classificacao <= 0 OR c.PK_ClassificacaoEconomica = @classificacao) ORDER BY c.Classificacao_Economica",
                r => new DTOOrcamentoLinha
                {
                    PK_OrcamentoLinha = r.GetInt32(0), FK_ClassificacaoEconomica = r.GetInt32(1), Classificacao_Economica = r.GetString(2),
                    Classif_Alinea = r.GetString(3), Classif_SubAlinea = r.GetString(4), Classif_Descricao = r.GetString(5),
                    Valor_Orcamentado = r.GetDouble(6), _ValorPocCabimentos = r.GetDouble(7), _ValorPocOrcamentoInicial = r.GetDouble(8),
                    Encargos_Assumidos = r.GetDouble(9)
                },
                ("@orcamento", orcamento.PK_Orcamento), ("@escola", idEscola), ("@ano", ano), ("@classificacao", idClassificacao),
                ("@de", dataDe.ToString("yyyy-MM-dd")), ("@ate", dataAte.ToString("yyyy-MM-dd")));
            foreach (var linha in linhas)
            {
                linha._RegistosPOCInicial = DB.Lista("SELECT PK_LancamentoConta, ContaPOC, Descricao, ValorDebito, ValorCredito, CodigoTipoLancamento, Data FROM LancamentoConta "
                        + "WHERE FK_OrcamentoLinha = @linha AND CodigoTipoLancamento = @tipo ORDER BY PK_LancamentoConta",
                    r => new DTOLancamentoContaPOC
                    {
                        _PKLancamentoConta = r.GetInt32(0), _ContaPOC = r.GetString(1), _DescricaoLancamento = r.GetString(2), _ValorDebito = r.GetDouble(3),
                        _ValorCredito = r.GetDouble(4), _CodigoTipoLancamento = r.GetString(5), _DataLancamento = DateTime.Parse(r.GetString(6))
                    },
                    ("@linha", linha.PK_OrcamentoLinha), ("@tipo", ContasOrcamentoService.TipoInicial));
            }
            return linhas.GroupBy(l => ClassificacaoEconomicaService.Capitulo(l.Classificacao_Economica))
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>Se a escola já tem orçamento de despesa neste fólio, com esta FF e atividade.</summary>
        public bool CheckOrcamentoDespesaJaExiste(int idEscola, int ano, int idAtividade, int idFonteFinanciamento, int idFolio)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM OrcamentoDespesa WHERE FK_Escola = @escola AND Ano = @ano AND FK_Atividade = @atividade AND FK_FonteFinanciamento = @ff AND FK_Folio = @folio",
                ("@escola", idEscola), ("@ano", ano), ("@atividade", idAtividade), ("@ff", idFonteFinanciamento), ("@folio", idFolio))) > 0;
        }

        /// <summary>
        /// Cria o orçamento de despesa (pkOrcamento 0) ou altera-o; com criarLinhas, junta-lhe uma linha a zero por cada
        /// classificação do fólio. Devolve a sua chave.
        /// </summary>
        public int SaveOrcamentoDespesa(int pkOrcamento, int idEscola, int ano, int idAtividade, int idFonteFinanciamento, int idFolio, bool importado, string logIP, bool criarLinhas)
        {
            int id = Convert.ToInt32(DB.Valor(pkOrcamento == 0
                    ? "INSERT INTO OrcamentoDespesa (FK_Escola, Ano, FK_Atividade, FK_FonteFinanciamento, FK_Folio) VALUES (@escola, @ano, @atividade, @ff, @folio); SELECT last_insert_rowid()"
                    : "UPDATE OrcamentoDespesa SET FK_Atividade = @atividade, FK_FonteFinanciamento = @ff, FK_Folio = @folio WHERE PK_Orcamento = @pk; SELECT @pk",
                ("@pk", pkOrcamento), ("@escola", idEscola), ("@ano", ano), ("@atividade", idAtividade), ("@ff", idFonteFinanciamento), ("@folio", idFolio)));
            if (criarLinhas)
                DB.Valor("INSERT INTO OrcamentoDespesaLinha (FK_Orcamento, FK_ClassificacaoEconomica) SELECT @orcamento, c.PK_ClassificacaoEconomica FROM FolioClassificacao fc "
                        + "JOIN ClassificacaoEconomica c ON c.PK_ClassificacaoEconomica = fc.FK_ClassificacaoEconomica WHERE fc.FK_Folio = @folio AND c.Ano = @ano "
                        + "AND NOT EXISTS (SELECT 1 FROM OrcamentoDespesaLinha l WHERE l.FK_Orcamento = @orcamento AND l.FK_ClassificacaoEconomica = c.PK_ClassificacaoEconomica)",
                    ("@orcamento", id), ("@folio", idFolio), ("@ano", ano));
            return id;
        }

        /// <summary>Se foi importada uma proposta de orçamento para o ano (tabela PropostaOrcamentoImportada).</summary>
        public bool TemImportacaoPropostaOrcamentoAssociadaNoAno(int ano)
        {
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM PropostaOrcamentoImportada WHERE Ano = @ano", ("@ano", ano))) > 0;
        }

        /// <summary>O valor orçamentado da linha com os lançamentos por gravar: os saldos credores das contas 021 e 023.</summary>
        public double GetValorOrcamentoDespesaParaGravar(DTOOrcamentoLinha linha, int ano)
        {
            return -(SNCOrcamentoService.Saldo(linha, "021") + SNCOrcamentoService.Saldo(linha, "023"));
        }

        /// <summary>Grava o valor orçamentado da linha e os seus lançamentos por gravar, que recebem a sua chave.</summary>
        public void SaveLinhaOrcamentoDespesa(int idEscola, int ano, int pkOrcamento, DTOOrcamentoLinha linha, string logIP)
        {
            DB.Valor("UPDATE OrcamentoDespesaLinha SET Valor_Orcamentado = @valor WHERE PK_OrcamentoLinha = @linha AND FK_Orcamento = @orcamento",
                ("@valor", linha.Valor_Orcamentado), ("@linha", linha.PK_OrcamentoLinha), ("@orcamento", pkOrcamento));
            foreach (var l in SNCOrcamentoService.PorGravar(linha).ToList())
                l._PKLancamentoConta = SNCOrcamentoService.GravarLancamento(idEscola, ano, l, linha.PK_OrcamentoLinha, 0);
        }
    }
}
