-- The tables this layer reads and writes, created when the database file is new.
CREATE TABLE Escola (IdEscola INTEGER PRIMARY KEY, Nome TEXT NOT NULL, TemAse INTEGER NOT NULL DEFAULT 0, CodigoMisi TEXT NOT NULL DEFAULT '');
CREATE TABLE Perfis (Ordem INTEGER PRIMARY KEY, NomePerfil TEXT NOT NULL);
CREATE TABLE configuracaodeAcesso (
    NomePerfil TEXT NOT NULL, DescMenuPai TEXT NOT NULL, DescSubMenu TEXT NOT NULL,
    AcessoTotal INTEGER NOT NULL DEFAULT 0, Visivel INTEGER NOT NULL DEFAULT 1,
    PCriar INTEGER NOT NULL DEFAULT 0, PEditar INTEGER NOT NULL DEFAULT 0, PApagar INTEGER NOT NULL DEFAULT 0);
-- Certificates (Finanças, Segurança Social) are valid up to their yyyy-MM-dd date; '' is none.
CREATE TABLE Fornecedor (
    PK_Fornecedor INTEGER PRIMARY KEY, Nome_Fornecedor TEXT NOT NULL, NIF TEXT NOT NULL, Ativo INTEGER NOT NULL DEFAULT 1, CodigoInterno INTEGER NOT NULL DEFAULT 0,
    ValidadeCertidaoFinancas TEXT NOT NULL DEFAULT '', ValidadeCertidaoSS TEXT NOT NULL DEFAULT '');
CREATE TABLE Recibo (
    PK_Recibo INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, Ano INTEGER NOT NULL, FK_Fornecedor INTEGER NOT NULL DEFAULT 0,
    Numero_Recibo TEXT NOT NULL, Data_Recibo TEXT NOT NULL, NIF_Entidade TEXT NOT NULL, Nome_Entidade TEXT NOT NULL,
    Descricao_Recibo TEXT NOT NULL, Valor_Recibo REAL NOT NULL, Forma_Pagamento TEXT NOT NULL, Numero_Cheque TEXT NOT NULL, Nome_Banco TEXT NOT NULL);
CREATE TABLE FonteFinanciamento (PK_FonteFinanciamento INTEGER PRIMARY KEY, Num_FonteFinanciamento TEXT NOT NULL);
CREATE TABLE Atividade (PK_Atividade INTEGER PRIMARY KEY, Num_Atividade TEXT NOT NULL);
CREATE TABLE Folio (
    PK_Folio INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, Ano INTEGER NOT NULL, Tipo_Folio INTEGER NOT NULL,
    Descricao_Folio TEXT NOT NULL, FK_FonteFinanciamento INTEGER NOT NULL, FK_Atividade INTEGER NOT NULL, Ativo INTEGER NOT NULL DEFAULT 1,
    Ase INTEGER NOT NULL DEFAULT 0);
CREATE TABLE ClassificacaoEconomica (
    PK_ClassificacaoEconomica INTEGER PRIMARY KEY, Ano INTEGER NOT NULL, Classificacao_Economica TEXT NOT NULL,
    Classif_Alinea TEXT NOT NULL DEFAULT '', Classif_SubAlinea TEXT NOT NULL DEFAULT '', Classif_Descricao TEXT NOT NULL, ClassifAA INTEGER NOT NULL DEFAULT 0);
CREATE TABLE FolioClassificacao (FK_Folio INTEGER NOT NULL, FK_ClassificacaoEconomica INTEGER NOT NULL);
CREATE TABLE OrcamentoDespesa (
    PK_Orcamento INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, Ano INTEGER NOT NULL, FK_Atividade INTEGER NOT NULL, FK_FonteFinanciamento INTEGER NOT NULL, FK_Folio INTEGER NOT NULL);
CREATE TABLE PropostaOrcamentoImportada (Ano INTEGER NOT NULL);
CREATE TABLE MesBloqueado (FK_Escola INTEGER NOT NULL, Ano INTEGER NOT NULL, Mes INTEGER NOT NULL);
CREATE TABLE PlanoContas (Conta TEXT PRIMARY KEY, Descricao TEXT NOT NULL);
CREATE TABLE OrcamentoDespesaLinha (
    PK_OrcamentoLinha INTEGER PRIMARY KEY AUTOINCREMENT, FK_Orcamento INTEGER NOT NULL, FK_ClassificacaoEconomica INTEGER NOT NULL, Valor_Orcamentado REAL NOT NULL DEFAULT 0);
-- Ledger entries; Data is yyyy-MM-dd.
CREATE TABLE LancamentoConta (
    PK_LancamentoConta INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, Ano INTEGER NOT NULL, Data TEXT NOT NULL, ContaPOC TEXT NOT NULL,
    FK_OrcamentoLinha INTEGER NOT NULL DEFAULT 0, ValorDebito REAL NOT NULL DEFAULT 0, ValorCredito REAL NOT NULL DEFAULT 0,
    CodigoTipoLancamento TEXT NOT NULL DEFAULT '', Descricao TEXT NOT NULL DEFAULT '', FK_RelacaoNecessidades INTEGER NOT NULL DEFAULT 0,
    FK_Encargo INTEGER NOT NULL DEFAULT 0, NumeroLancamento INTEGER NOT NULL DEFAULT 0, FK_FolhaCofre INTEGER NOT NULL DEFAULT 0);
-- Products of the suppliers, their VAT (Taxa is a fraction) and the rubricas each may have.
CREATE TABLE Iva (PK_Iva INTEGER PRIMARY KEY, Taxa REAL NOT NULL);
CREATE TABLE Produto (
    PK_Produto INTEGER PRIMARY KEY, FK_Fornecedor INTEGER NOT NULL, Nome_Produto TEXT NOT NULL, FK_IVA INTEGER NOT NULL DEFAULT 0, CodigoInternoEscola TEXT NOT NULL DEFAULT '');
CREATE TABLE ProdutoClassificacao (FK_Produto INTEGER NOT NULL, FK_ClassificacaoEconomica INTEGER NOT NULL);
CREATE TABLE FornecedorCabimentoCompromisso (PK_FornecedorCabComp INTEGER PRIMARY KEY AUTOINCREMENT, FK_Fornecedor INTEGER NOT NULL, NumCab INTEGER NOT NULL DEFAULT 0, NumComp INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Requisitante (
    PK_Requisitante INTEGER PRIMARY KEY, FK_Escola INTEGER NOT NULL, Nome_Requisitante TEXT NOT NULL, CodigoInterno TEXT NOT NULL DEFAULT '',
    Ativo INTEGER NOT NULL DEFAULT 1, FK_Utilizador INTEGER NOT NULL DEFAULT 0);
CREATE TABLE UtilizadorTipoAcesso (FK_Utilizador INTEGER NOT NULL, TipoAcesso TEXT NOT NULL);
-- Needs requests (RN) and their lines; dates are dd-MM-yyyy, '' when not yet committed or authorised.
CREATE TABLE RelacaoNecessidades (
    PK_RelacaoNecessidades INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, AnoEconomico INTEGER NOT NULL, Numero_Relacao INTEGER NOT NULL,
    Data_Relacao TEXT NOT NULL, FK_Requisitante INTEGER NOT NULL DEFAULT 0, Nome_Requisitante TEXT NOT NULL DEFAULT '', Observacoes TEXT NOT NULL DEFAULT '',
    NumeroCabimento INTEGER NOT NULL DEFAULT 0, Data_Cabimento TEXT NOT NULL DEFAULT '', Data_Autorizacao TEXT NOT NULL DEFAULT '',
    Medida INTEGER NOT NULL DEFAULT 17, Encerrada INTEGER NOT NULL DEFAULT 0, FK_RelacaoNecessidadesSASE INTEGER NOT NULL DEFAULT 0);
CREATE TABLE RelacaoNecessidadesValores (
    PK_RelacaoNecessidadesValor INTEGER PRIMARY KEY AUTOINCREMENT, FK_RelacaoNecessidades INTEGER NOT NULL, FK_Produto INTEGER NOT NULL, Nome_Produto TEXT NOT NULL,
    Quantidade REAL NOT NULL, Valor_Unitario REAL NOT NULL, FK_Iva INTEGER NOT NULL DEFAULT 0, Valor_IVA TEXT NOT NULL DEFAULT '', ValorTotalComIva REAL NOT NULL,
    FK_Folio INTEGER NOT NULL DEFAULT 0, FK_ClassificacaoEconomica INTEGER NOT NULL DEFAULT 0, Cabimentacao_Aceite INTEGER NOT NULL DEFAULT 0,
    Autorizacao_Aceite INTEGER NOT NULL DEFAULT 0, FK_RDF INTEGER NOT NULL DEFAULT 0, FK_Requisicao INTEGER NOT NULL DEFAULT 0, Economato INTEGER NOT NULL DEFAULT 0,
    FK_ContratoValor INTEGER NOT NULL DEFAULT 0);
-- Commitments, cash sheets, and operations begun and not yet ended; dates are yyyy-MM-dd.
CREATE TABLE Encargo (
    PK_Encargo INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, AnoEconomico INTEGER NOT NULL, FK_Fornecedor INTEGER NOT NULL DEFAULT 0,
    NumeroCompromisso INTEGER NOT NULL DEFAULT 0, DataCompromisso TEXT, NumeroRequisicao INTEGER NOT NULL DEFAULT 0, DataRequisicao TEXT, NumeroRDF INTEGER NOT NULL DEFAULT 0, DataRDF TEXT, DataAutorizacaoPagam TEXT, DataPagamento TEXT,
    FK_FolhaCofre INTEGER NOT NULL DEFAULT 0, NumAutorizacao INTEGER NOT NULL DEFAULT 0, NumeroFatura TEXT NOT NULL DEFAULT '', DataFatura TEXT,
    ValorTotalSemIva REAL NOT NULL DEFAULT 0, ValorIva REAL NOT NULL DEFAULT 0, ValorTotalComIva REAL NOT NULL DEFAULT 0, FK_Folio INTEGER NOT NULL DEFAULT 0,
    FK_ClassificacaoEconomica INTEGER NOT NULL DEFAULT 0, FK_EncargoSASE INTEGER NOT NULL DEFAULT 0, ExtraOrcamental INTEGER NOT NULL DEFAULT 0,
    FK_EncargoEstornado INTEGER NOT NULL DEFAULT 0, KeyEncargoSimplificado TEXT NOT NULL DEFAULT '');
-- The products of a commitment (TaxaIva a fraction, TotalSemIva the line total) and the commitment's
-- IRS withholdings, cost centres and transfers to the next year.
CREATE TABLE EncargoProduto (
    PK_EncargoProduto INTEGER PRIMARY KEY AUTOINCREMENT, FK_Encargo INTEGER NOT NULL, FK_Produto INTEGER NOT NULL DEFAULT 0, FK_RelacaoNecessidadesValor INTEGER NOT NULL DEFAULT 0,
    Nome_Produto TEXT NOT NULL DEFAULT '', FK_Iva INTEGER NOT NULL DEFAULT 0, TaxaIva REAL NOT NULL DEFAULT 0, Quantidade REAL NOT NULL DEFAULT 0,
    TotalSemIva REAL NOT NULL DEFAULT 0, TotalComIva REAL NOT NULL DEFAULT 0);
CREATE TABLE EncargoIRS (PK_EncargoIRS INTEGER PRIMARY KEY AUTOINCREMENT, FK_Encargo INTEGER NOT NULL, Tipo TEXT NOT NULL);
CREATE TABLE EncargoCentroCusto (FK_Encargo INTEGER NOT NULL, FK_CentroCusto INTEGER NOT NULL);
CREATE TABLE CompromissoTransitar (PK_CompromissoTransitar INTEGER PRIMARY KEY AUTOINCREMENT, FK_Encargo INTEGER NOT NULL, Encerrado INTEGER NOT NULL DEFAULT 0);
CREATE TABLE FolhaCofre (
    PK_FolhaCofre INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, AnoEconomico INTEGER NOT NULL, Data TEXT NOT NULL,
    FK_TipoMovimentoFolhaCofre INTEGER NOT NULL DEFAULT 0, NumeroDocumento INTEGER NOT NULL DEFAULT 0, NumeroCheque TEXT NOT NULL DEFAULT '',
    Descricao TEXT NOT NULL DEFAULT '', Valor REAL NOT NULL DEFAULT 0);
CREATE TABLE ProcessamentoIncompleto (
    PK_ProcessamentoIncompleto INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, AnoEconomico INTEGER NOT NULL, TipoRegisto TEXT NOT NULL,
    TipoOperacao TEXT NOT NULL, FK_OrigemRegisto INTEGER, Descricao TEXT NOT NULL, LogIP TEXT NOT NULL DEFAULT '');
CREATE TABLE RegistoLOG (Ano INTEGER NOT NULL, Data TEXT NOT NULL, Tipo TEXT NOT NULL, Texto TEXT NOT NULL, Detalhe TEXT NOT NULL DEFAULT '', LogIP TEXT NOT NULL DEFAULT '');
-- The official mapping of economic classifications to chart accounts; the analytic plan of each
-- school year (TipoEnsino: Todos, Grupo, Regular, Profissional, Recorrente or Efa) and the entry
-- templates with the level-5 accounts and weights (pupils) they open.
CREATE TABLE MapeamentoPOC (Classificacao TEXT NOT NULL, ContaPOC TEXT NOT NULL);
CREATE TABLE DadosAnalitica (
    AnoLetivo INTEGER NOT NULL, CodNivel1 TEXT NOT NULL, CodNivel2 TEXT NOT NULL, CodNivel3 TEXT NOT NULL, CodNivel4 TEXT NOT NULL, CodNivel5 TEXT NOT NULL,
    Nivel1 TEXT NOT NULL, Nivel2 TEXT NOT NULL, Nivel3 TEXT NOT NULL, Nivel4 TEXT NOT NULL, Nivel5 TEXT NOT NULL, ContaRefletida TEXT NOT NULL, TipoEnsino TEXT NOT NULL DEFAULT 'Todos');
CREATE TABLE LancamentoTipo (PK_LancamentosTipo INTEGER PRIMARY KEY AUTOINCREMENT, Sigla TEXT NOT NULL, Nome TEXT NOT NULL, Ativo INTEGER NOT NULL DEFAULT 1);
CREATE TABLE LancamentoTipoLinha (FK_LancamentoTipo INTEGER NOT NULL, CodNivel5 TEXT NOT NULL, NumAlunos INTEGER NOT NULL DEFAULT 1);
-- The kinds of teaching of the installation (one row).
CREATE TABLE Instalacao (TemRegular INTEGER NOT NULL DEFAULT 1, TemProfissional INTEGER NOT NULL DEFAULT 0, TemRecorrente INTEGER NOT NULL DEFAULT 0, TemEfa INTEGER NOT NULL DEFAULT 0);
-- Reference data.
INSERT INTO Instalacao DEFAULT VALUES;
INSERT INTO Perfis (Ordem, NomePerfil) VALUES (1, 'SUPERVISOR'), (2, 'CONTABILIDADE'), (3, 'TESOURARIA'), (4, 'CONSULTA');
INSERT INTO PlanoContas (Conta, Descricao) VALUES
    ('021', 'Dotações iniciais'), ('023', 'Modificações orçamentais'), ('024', 'Dotações disponíveis'), ('025', 'Cabimentos'),
    ('026', 'Compromissos'), ('027', 'Obrigações'), ('028', 'Pagamentos'), ('111', 'Caixa'), ('121', 'Depósitos à ordem'), ('3121', 'Compras de mercadorias'), ('4361', 'Equipamento informático'),
    ('6238', 'Outros materiais de consumo'), ('6263', 'Limpeza, higiene e conforto'), ('6268', 'Outros serviços');
INSERT INTO MapeamentoPOC (Classificacao, ContaPOC) VALUES
    ('02.01.21', '6238'), ('02.02.02', '6263'), ('02.02.25', '6268'), ('07.01.07', '4361');
INSERT INTO Iva (PK_Iva, Taxa) VALUES (1, 0), (2, 0.06), (3, 0.13), (4, 0.23);
