-- A small sample school, loaded with: dotnet run --project exemplo -- --dados exemplo/dados.sql
INSERT INTO Escola (IdEscola, Nome, TemAse, CodigoMisi) VALUES (1, 'Escola Básica de Exemplo', 1, '123456');
INSERT INTO configuracaodeAcesso (NomePerfil, DescMenuPai, DescSubMenu, AcessoTotal, Visivel, PCriar, PEditar, PApagar) VALUES
    ('CONTABILIDADE', 'Movimentos', 'Compromissos', 1, 1, 1, 1, 1),
    ('TESOURARIA', 'Movimentos', 'Compromissos', 0, 1, 0, 0, 0),
    ('TESOURARIA', 'Movimentos', 'Recibos', 0, 1, 1, 1, 0),
    ('CONTABILIDADE', 'Tabelas', 'Recibos', 1, 1, 1, 1, 1),
    ('CONTABILIDADE', 'Movimentos', 'Orçamento', 1, 1, 1, 1, 1),
    ('CONTABILIDADE', 'Movimentos', 'RN/Cabimento', 1, 1, 1, 1, 1);
INSERT INTO Fornecedor (PK_Fornecedor, Nome_Fornecedor, NIF, ValidadeCertidaoFinancas, ValidadeCertidaoSS) VALUES
    (1, 'Papelaria Central, Lda', '501234560', '2027-06-30', '2027-06-30'), (2, 'Limpezas do Norte, SA', '509876544', '2027-06-30', '2026-01-31');
INSERT INTO Recibo (FK_Escola, Ano, FK_Fornecedor, Numero_Recibo, Data_Recibo, NIF_Entidade, Nome_Entidade, Descricao_Recibo, Valor_Recibo, Forma_Pagamento, Numero_Cheque, Nome_Banco) VALUES
    (1, 2026, 1, '1', '15-01-2026', '501234560', 'Papelaria Central, Lda', 'Material de escritório', 120.5, 'T', '', ''),
    (1, 2026, 0, '2', '03-02-2026', '', 'Associação de Pais', 'Visita de estudo', 45, 'N', '', '');
INSERT INTO FonteFinanciamento (PK_FonteFinanciamento, Num_FonteFinanciamento) VALUES (1, '311'), (2, '513');
INSERT INTO Atividade (PK_Atividade, Num_Atividade) VALUES (1, '181'), (2, '196');
INSERT INTO Folio (PK_Folio, FK_Escola, Ano, Tipo_Folio, Descricao_Folio, FK_FonteFinanciamento, FK_Atividade, Ativo) VALUES
    (1, 1, 2026, 1, 'Funcionamento', 1, 1, 1), (2, 1, 2026, 2, 'Receitas próprias', 2, 2, 1), (3, 1, 2026, 3, 'Projeto encerrado', 2, 1, 0),
    (4, 1, 2026, 4, 'Ação social escolar', 1, 2, 1);
INSERT INTO ClassificacaoEconomica (PK_ClassificacaoEconomica, Ano, Classificacao_Economica, Classif_Alinea, Classif_SubAlinea, Classif_Descricao) VALUES
    (1, 2026, '02.01.21', '', '', 'Outros bens'), (2, 2026, '02.02.02', '', '', 'Limpeza e higiene'),
    (3, 2026, '02.02.25', '', '', 'Outros serviços'), (4, 2026, '07.01.07', '', '', 'Equipamento de informática');
INSERT INTO FolioClassificacao (FK_Folio, FK_ClassificacaoEconomica) VALUES (1, 1), (1, 2), (1, 3), (2, 1), (4, 3);
INSERT INTO OrcamentoDespesa (PK_Orcamento, FK_Escola, Ano, FK_Atividade, FK_FonteFinanciamento, FK_Folio) VALUES (1, 1, 2026, 1, 1, 1), (2, 1, 2026, 2, 1, 4);
INSERT INTO MesBloqueado (FK_Escola, Ano, Mes) VALUES (1, 2026, 1);
INSERT INTO OrcamentoDespesaLinha (PK_OrcamentoLinha, FK_Orcamento, FK_ClassificacaoEconomica, Valor_Orcamentado) VALUES
    (1, 1, 1, 5000), (2, 1, 2, 0), (3, 1, 4, 0), (4, 1, 3, 1500), (5, 2, 3, 1000);
INSERT INTO LancamentoConta (FK_Escola, Ano, Data, ContaPOC, FK_OrcamentoLinha, ValorDebito, ValorCredito, CodigoTipoLancamento) VALUES
    (1, 2026, '2026-01-02', '024', 1, 5000, 0, 'ORCINI'), (1, 2026, '2026-01-02', '021', 1, 0, 5000, 'ORCINI'), (1, 2026, '2026-02-10', '025', 1, 1230, 0, 'RN'), (1, 2026, '2026-02-10', '024', 1, 0, 1230, 'RN'),
    (1, 2026, '2026-01-02', '024', 4, 1500, 0, 'ORCINI'), (1, 2026, '2026-01-02', '021', 4, 0, 1500, 'ORCINI'),
    (1, 2026, '2026-01-02', '024', 5, 1000, 0, 'ORCINI'), (1, 2026, '2026-01-02', '021', 5, 0, 1000, 'ORCINI');
INSERT INTO Produto (PK_Produto, FK_Fornecedor, Nome_Produto, FK_IVA) VALUES
    (1, 1, 'Papel A4 (resma)', 4), (2, 1, 'Encadernação', 4), (3, 2, 'Detergente multiusos 5 L', 4);
INSERT INTO ProdutoClassificacao (FK_Produto, FK_ClassificacaoEconomica) VALUES (1, 1), (2, 3), (3, 2);
INSERT INTO Requisitante (PK_Requisitante, FK_Escola, Nome_Requisitante, FK_Utilizador) VALUES (1, 1, 'Secretaria', 1), (2, 1, 'Biblioteca', 0);
INSERT INTO UtilizadorTipoAcesso (FK_Utilizador, TipoAcesso) VALUES (1, 'AUTOCAB'), (1, 'AUTOPAGTO');
INSERT INTO RelacaoNecessidades (PK_RelacaoNecessidades, FK_Escola, AnoEconomico, Numero_Relacao, Data_Relacao, FK_Requisitante, Nome_Requisitante) VALUES
    (1, 1, 2026, 1, '10-02-2026', 2, 'Biblioteca');
INSERT INTO RelacaoNecessidadesValores (FK_RelacaoNecessidades, FK_Produto, Nome_Produto, Quantidade, Valor_Unitario, FK_Iva, Valor_IVA, ValorTotalComIva, FK_Folio, FK_ClassificacaoEconomica) VALUES
    (1, 2, 'Encadernação', 10, 2, 4, '23,00%', 24.6, 1, 3);
INSERT INTO RelacaoNecessidades (PK_RelacaoNecessidades, FK_Escola, AnoEconomico, Numero_Relacao, Data_Relacao, FK_Requisitante, Nome_Requisitante, NumeroCabimento, Data_Cabimento, Data_Autorizacao) VALUES
    (2, 1, 2026, 2, '09-02-2026', 1, 'Secretaria', 1, '10-02-2026', '10-02-2026');
INSERT INTO RelacaoNecessidadesValores (PK_RelacaoNecessidadesValor, FK_RelacaoNecessidades, FK_Produto, Nome_Produto, Quantidade, Valor_Unitario, FK_Iva, Valor_IVA, ValorTotalComIva, FK_Folio, FK_ClassificacaoEconomica, Cabimentacao_Aceite, Autorizacao_Aceite) VALUES
    (2, 2, 1, 'Papel A4 (resma)', 100, 4, 4, '23,00%', 492, 1, 1, 1, 1), (3, 2, 1, 'Papel A4 (resma)', 100, 4, 4, '23,00%', 492, 1, 1, 1, 1),
    (4, 2, 1, 'Papel A4 (resma)', 50, 4, 4, '23,00%', 246, 1, 1, 1, 1);
-- The analytic plan of the school year 2025/2026 (the default lines of each cycle and two of the library) and a template.
INSERT INTO DadosAnalitica (AnoLetivo, CodNivel1, CodNivel2, CodNivel3, CodNivel4, CodNivel5, Nivel1, Nivel2, Nivel3, Nivel4, Nivel5, ContaRefletida) VALUES
    (2025, '91', '911', '911123456', '9111234561', '91112345613', 'Atividade Principal Ensino', 'Pré-Escolar', 'Escola Básica de Exemplo', 'Funcionamento', 'Funcionamento', '90113'),
    (2025, '91', '912', '912123456', '9121234561', '91212345613', 'Atividade Principal Ensino', '1º Ciclo', 'Escola Básica de Exemplo', 'Funcionamento', 'Funcionamento', '90113'),
    (2025, '91', '913', '913123456', '9131234561', '91312345613', 'Atividade Principal Ensino', '2º Ciclo', 'Escola Básica de Exemplo', 'Funcionamento', 'Funcionamento', '90113'),
    (2025, '91', '914', '914123456', '9141234561', '91412345613', 'Atividade Principal Ensino', '3º Ciclo', 'Escola Básica de Exemplo', 'Funcionamento', 'Funcionamento', '90113'),
    (2025, '91', '915', '915123456', '9151234561', '91512345613', 'Atividade Principal Ensino', 'Secundario', 'Escola Básica de Exemplo', 'Funcionamento', 'Funcionamento', '90113');
INSERT INTO LancamentoTipo (PK_LancamentosTipo, Sigla, Nome) VALUES (1, 'CICLOS', 'Funcionamento do 2º e 3º ciclos'), (2, 'SEC', 'Funcionamento do secundário');
INSERT INTO LancamentoTipoLinha (FK_LancamentoTipo, CodNivel5, NumAlunos) VALUES (1, '91312345613', 120), (1, '91412345613', 180), (2, '91512345613', 1), (2, '91612345613', 1);
