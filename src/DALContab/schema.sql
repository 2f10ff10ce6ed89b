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
-- Reference data.
INSERT INTO Perfis (Ordem, NomePerfil) VALUES (1, 'SUPERVISOR'), (2, 'CONTABILIDADE'), (3, 'TESOURARIA'), (4, 'CONSULTA');
