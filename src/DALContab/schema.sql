-- The tables this layer reads and writes, created when the database file is new.
CREATE TABLE Escola (IdEscola INTEGER PRIMARY KEY, Nome TEXT NOT NULL, TemAse INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Perfis (Ordem INTEGER PRIMARY KEY, NomePerfil TEXT NOT NULL);
CREATE TABLE configuracaodeAcesso (
    NomePerfil TEXT NOT NULL, DescMenuPai TEXT NOT NULL, DescSubMenu TEXT NOT NULL,
    AcessoTotal INTEGER NOT NULL DEFAULT 0, Visivel INTEGER NOT NULL DEFAULT 1,
    PCriar INTEGER NOT NULL DEFAULT 0, PEditar INTEGER NOT NULL DEFAULT 0, PApagar INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Fornecedor (PK_Fornecedor INTEGER PRIMARY KEY, Nome_Fornecedor TEXT NOT NULL, NIF TEXT NOT NULL);
CREATE TABLE Recibo (
    PK_Recibo INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, Ano INTEGER NOT NULL, FK_Fornecedor INTEGER NOT NULL DEFAULT 0,
    Numero_Recibo TEXT NOT NULL, Data_Recibo TEXT NOT NULL, NIF_Entidade TEXT NOT NULL, Nome_Entidade TEXT NOT NULL,
    Descricao_Recibo TEXT NOT NULL, Valor_Recibo REAL NOT NULL, Forma_Pagamento TEXT NOT NULL, Numero_Cheque TEXT NOT NULL, Nome_Banco TEXT NOT NULL);
CREATE TABLE FonteFinanciamento (PK_FonteFinanciamento INTEGER PRIMARY KEY, Num_FonteFinanciamento TEXT NOT NULL);
CREATE TABLE Atividade (PK_Atividade INTEGER PRIMARY KEY, Num_Atividade TEXT NOT NULL);
CREATE TABLE Folio (
    PK_Folio INTEGER PRIMARY KEY AUTOINCREMENT, FK_Escola INTEGER NOT NULL, Ano INTEGER NOT NULL, Tipo_Folio INTEGER NOT NULL,
    Descricao_Folio TEXT NOT NULL, FK_FonteFinanciamento INTEGER NOT NULL, FK_Atividade INTEGER NOT NULL, Ativo INTEGER NOT NULL DEFAULT 1);
CREATE TABLE ClassificacaoEconomica (
    PK_ClassificacaoEconomica INTEGER PRIMARY KEY, Ano INTEGER NOT NULL, Classificacao_Economica TEXT NOT NULL,
    Classif_Alinea TEXT NOT NULL DEFAULT '', Classif_SubAlinea TEXT NOT NULL DEFAULT '', Classif_Descricao TEXT NOT NULL);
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
    CodigoTipoLancamento TEXT NOT NULL DEFAULT '', Descricao TEXT NOT NULL DEFAULT '');
-- Reference data.
INSERT INTO Perfis (Ordem, NomePerfil) VALUES (1, 'SUPERVISOR'), (2, 'CONTABILIDADE'), (3, 'TESOURARIA'), (4, 'CONSULTA');
INSERT INTO PlanoContas (Conta, Descricao) VALUES
    ('021', 'Dotações iniciais'), ('023', 'Modificações orçamentais'), ('024', 'Dotações disponíveis'), ('025', 'Cabimentos');
