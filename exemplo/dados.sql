-- A small sample school, loaded with: dotnet run --project exemplo -- --dados exemplo/dados.sql
INSERT INTO Escola (IdEscola, Nome, TemAse) VALUES (1, 'Escola Básica de Exemplo', 1);
INSERT INTO configuracaodeAcesso (NomePerfil, DescMenuPai, DescSubMenu, AcessoTotal, Visivel, PCriar, PEditar, PApagar) VALUES
    ('CONTABILIDADE', 'Movimentos', 'Compromissos', 1, 1, 1, 1, 1),
    ('TESOURARIA', 'Movimentos', 'Compromissos', 0, 1, 0, 0, 0),
    ('TESOURARIA', 'Movimentos', 'Recibos', 0, 1, 1, 1, 0);
