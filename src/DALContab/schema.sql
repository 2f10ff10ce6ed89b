-- The tables this layer reads and writes, created when the database file is new.
CREATE TABLE Escola (IdEscola INTEGER PRIMARY KEY, Nome TEXT NOT NULL, TemAse INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Perfis (Ordem INTEGER PRIMARY KEY, NomePerfil TEXT NOT NULL);
CREATE TABLE configuracaodeAcesso (
    NomePerfil TEXT NOT NULL, DescMenuPai TEXT NOT NULL, DescSubMenu TEXT NOT NULL,
    AcessoTotal INTEGER NOT NULL DEFAULT 0, Visivel INTEGER NOT NULL DEFAULT 1,
    PCriar INTEGER NOT NULL DEFAULT 0, PEditar INTEGER NOT NULL DEFAULT 0, PApagar INTEGER NOT NULL DEFAULT 0);
-- Reference data.
INSERT INTO Perfis (Ordem, NomePerfil) VALUES (1, 'SUPERVISOR'), (2, 'CONTABILIDADE'), (3, 'TESOURARIA'), (4, 'CONSULTA');
