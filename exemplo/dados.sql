-- A small sample school, loaded with: dotnet run --project exemplo -- --dados exemplo/dados.sql
INSERT INTO Escola (IdEscola, Nome, TemAse) VALUES (1, 'Escola Básica de Exemplo', 1);
INSERT INTO configuracaodeAcesso (NomePerfil, DescMenuPai, DescSubMenu, AcessoTotal, Visivel, PCriar, PEditar, PApagar) VALUES
    ('CONTABILIDADE', 'Movimentos', 'Compromissos', 1, 1, 1, 1, 1),
    ('TESOURARIA', 'Movimentos', 'Compromissos', 0, 1, 0, 0, 0),
    ('TESOURARIA', 'Movimentos', 'Recibos', 0, 1, 1, 1, 0),
    ('CONTABILIDADE', 'Tabelas', 'Recibos', 1, 1, 1, 1, 1);
INSERT INTO Fornecedor (PK_Fornecedor, Nome_Fornecedor, NIF) VALUES (1, 'Papelaria Central, Lda', '501234560'), (2, 'Limpezas do Norte, SA', '509876544');
INSERT INTO Recibo (FK_Escola, Ano, FK_Fornecedor, Numero_Recibo, Data_Recibo, NIF_Entidade, Nome_Entidade, Descricao_Recibo, Valor_Recibo, Forma_Pagamento, Numero_Cheque, Nome_Banco) VALUES
    (1, 2026, 1, '1', '15-01-2026', '501234560', 'Papelaria Central, Lda', 'Material de escritório', 120.5, 'T', '', ''),
    (1, 2026, 0, '2', '03-02-2026', '', 'Associação de Pais', 'Visita de estudo', 45, 'N', '', '');
