/*
 * Runs the commitment, simplified-commitment and RDF voice services against the shared example
 * database. Each test validates a request and copies the numbers, dates and ids that the preview
 * chose back into it. Gravar expects those values back. The test then saves and checks the totals,
 * the numbering, and what later lookups and validations return. The tests build on the rows that
 * earlier saves leave in the database, so statements within a test depend on their order.
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.Acessibilidade;
using Xunit;

/// <summary>Commitments, simplified commitments and RDFs: they share the RN numbering with RNTests, so they run in its collection.</summary>
[Collection("RN")]
public class CompromissoTests
{
    /// <summary>
    /// Every context first makes sure the example database exists. Passing temAse false makes
    /// VerificarTemAse answer no, and the last test uses this to check that the simplified
    /// commitment is refused.
    /// </summary>
    private static ContextoOperacao Contexto(bool temAse = true)
    {
        BaseDadosExemplo.Garantir();
        return new ContextoOperacao { IdEscola = 1, Ano = 2026, IdUtilizador = 1, Perfis = new[] { "CONTABILIDADE" }.ToList(), Acessos = ConfiguracaoAcessosVoz.Obter(), VerificarTemAse = () => temAse };
    }

    /// <summary>
    /// A request for one line of RN number 2 from supplier 1, for the given quantity. Tests change
    /// the RN number or attach an Rdf before using it.
    /// </summary>
    private static PedidoCompromissoRN Pedido(int idLinhaRN, double quantidade)
    {
        return new PedidoCompromissoRN { IdFornecedor = 1, DataCompromisso = "2026-03-20", DataRequisicao = "2026-03-20",
            Relacoes = new List<PedidoRNCompromisso> { new PedidoRNCompromisso { Numero = 2, Linhas = new List<PedidoLinhaCompromisso> { new PedidoLinhaCompromisso { IdLinhaRN = idLinhaRN, Quantidade = quantidade } } } } };
    }

    /// <summary>
    /// Validar's errors are not looked at here: its preview data is read directly, and the chosen
    /// commitment number, requisition number, entry date and, when present, the RDF number are
    /// copied into the request before Gravar.
    /// </summary>
    private static ResultadoOperacao<CompromissoGravado> Comprometer(ContextoOperacao ctx, PedidoCompromissoRN pedido)
    {
        var servico = new CompromissosAcessService();
        var previa = servico.Validar(ctx, pedido).Dados;
        pedido.NumeroCompromisso = previa.NumeroCompromisso;
        pedido.NumeroRequisicao = previa.NumeroRequisicao;
        pedido.DataLancamentos = previa.DataLancamentos;
        if (pedido.Rdf != null) pedido.Rdf.NumeroRDF = previa.Rdf.NumeroRDF;
        return servico.Gravar(ctx, pedido);
    }

    [Fact]
    public void CompromissoDasLinhasDaRNComESemRDF()
    {
        var ctx = Contexto();
        var servico = new CompromissosAcessService();
        Assert.Equal(1, servico.Fornecedores(ctx, "papel").Dados.Single().IdFornecedor);
        Assert.Contains(servico.RNParaRequisicao(ctx, 1, 1).Dados.Itens.Single(r => r.Numero == 2).Linhas, l => l.IdLinhaRN == 2);
        Assert.StartsWith("A quantidade de Papel A4 (resma) na RN nº 2 tem de ser maior que zero e até 100", servico.Validar(ctx, Pedido(2, 150)).Erros.Single());
        var outraRN = Pedido(2, 10);
        // The same line id is refused under RN number 9, because that RN has no authorised lines
        // left to requisition from this supplier.
        outraRN.Relacoes[0].Numero = 9;
        Assert.Equal("A RN nº 9 não tem linhas autorizadas por requisitar deste fornecedor.", servico.Validar(ctx, outraRN).Erros.Single());

        // No Rdf was asked for, so the saved commitment has RDF number 0.
        var gravado = Comprometer(ctx, Pedido(2, 100)).Dados;
        Assert.Equal(new object[] { 492.0, 0 }, new object[] { gravado.TotalComIva, gravado.NumeroRDF });
        var comRdf = Pedido(3, 40);
        comRdf.Rdf = new PedidoRDFCriacao { DataRDF = "2026-03-28", NumeroFatura = "FT 20", TipoConta = "gastos", Conta = "6238", IdLancamentoTipo = 1 };
        var comRdfGravado = Comprometer(ctx, comRdf).Dados;
        // The save with an RDF takes the next commitment number. A null Falhou means the
        // commitment, the RDF and all its entries were saved.
        Assert.Equal(new object[] { gravado.NumeroCompromisso + 1, 196.8, null }, new object[] { comRdfGravado.NumeroCompromisso, comRdfGravado.TotalComIva, comRdfGravado.Falhou });
        Assert.True(comRdfGravado.NumeroRDF > 0);
        Assert.DoesNotContain(servico.RNParaRequisicao(ctx, 1, 1).Dados.Itens.SelectMany(r => r.Linhas), l => l.IdLinhaRN == 2 || l.IdLinhaRN == 3);
    }

    [Fact]
    public void RDFDeUmCompromisso()
    {
        var ctx = Contexto();
        var servico = new RDFAcessService();
        Assert.Equal(2, servico.LancamentosTipo(ctx, "", 1).Dados.Total);
        // The "ciclos" standard entry type splits the cost 40% and 60%.
        Assert.Equal(new[] { 40.0, 60.0 }, servico.DetalheLancamentoTipo(ctx, 0, "ciclos", "2026-03-25").Dados.Linhas.Select(l => l.Percentagem));
        int numero = Comprometer(ctx, Pedido(4, 50)).Dados.NumeroCompromisso;
        Assert.Equal("6238", servico.Contas(ctx, numero, "gastos", "").Dados.Single().Conta);

        var pedido = new PedidoRDF { NumeroCompromisso = numero, DataRDF = "2026-03-28", NumeroFatura = "FT 31", TipoConta = "gastos", LancamentoTipo = "ciclos" };
        // With no total given, the split is applied to the commitment's value of 246: 246 × 0.4 =
        // 98.4 and 246 × 0.6 = 147.6.
        Assert.Equal(new[] { 98.4, 147.6 }, servico.Validar(ctx, pedido).Dados.Analitica.Linhas.Select(l => l.Valor));
        // A total of 250 differs from the commitment's 246, so the split becomes 100 and 150 and
        // the AvisoOutroValor warning is raised.
        pedido.TotalComIva = 250;
        var validado = servico.Validar(ctx, pedido);
        var previa = validado.Dados;
        Assert.Equal(new object[] { 100.0, 150.0, true }, new object[] { previa.Analitica.Linhas[0].Valor, previa.Analitica.Linhas[1].Valor, validado.Avisos.Contains(RDFAcessService.AvisoOutroValor) });
        pedido.IdCompromisso = previa.IdCompromisso;
        pedido.NumeroRDF = previa.NumeroRDF;
        pedido.Conta = previa.Conta;
        pedido.IdLancamentoTipo = previa.Analitica.IdLancamentoTipo;
        // PreencherEncargo writes the RDF total onto the commitment, so the saved commitment now
        // holds 250.
        Assert.Equal(new object[] { previa.NumeroRDF, 250.0 }, new object[] { servico.Gravar(ctx, pedido).Dados.NumeroRDF, new CatalogoRDF(ctx).Compromisso(numero, new List<string>()).Valor_TotalComIva });
        // Validating again finds the RDF entry already saved for this commitment.
        Assert.Equal(RegrasRDF.JaTemRDF, servico.Validar(ctx, pedido).Erros.Single());
    }

    [Fact]
    public void CompromissoSimplificadoERDFDosRegistos()
    {
        var ctx = Contexto();
        // Two records of 120 and 80.5 on the same fólio and rubrica, for supplier 2, make a total
        // of 200.5.
        var pedido = new PedidoCompromissoSimplificado { IdFornecedor = 2, DataCompromisso = "2026-03-20", DataRequisicao = "2026-03-20",
            Registos = new List<PedidoRegistoSimplificado> {
                new PedidoRegistoSimplificado { Descricao = "Limpeza do refeitório", Valor = 120, Folio = 4, Rubrica = "02.02.25", Requisitante = "Secretaria" },
                new PedidoRegistoSimplificado { Descricao = "Lavagem de cortinas", Valor = 80.5, Folio = 4, Rubrica = "02.02.25", Requisitante = "Secretaria" } } };
        var servico = new CompromissoSimplificadoAcessService();
        var previa = servico.Validar(ctx, pedido).Dados;
        pedido.NumeroCompromisso = previa.NumeroCompromisso;
        pedido.NumeroRequisicao = previa.NumeroRequisicao;
        pedido.DataLancamentos = previa.DataLancamentos;
        // Gravar needs the fólio and rubrica ids that the preview resolved from the spoken numbers
        // and text.
        for (int i = 0; i < 2; i++) { pedido.Registos[i].IdFolio = previa.Registos[i].IdFolio; pedido.Registos[i].IdClassificacao = previa.Registos[i].IdClassificacao; }
        var gravado = servico.Gravar(ctx, pedido).Dados;
        // The two records end up with two distinct RN numbers.
        Assert.Equal(new object[] { 200.5, 2, null }, new object[] { gravado.Total, gravado.Gravados.Select(g => g.NumeroRN).Distinct().Count(), gravado.Falhou });
        // The same description again is the product created by the first save, not a new one.
        pedido.Registos.RemoveAt(1);
        // Clearing the numbers lets Validar choose new ones for a second commitment.
        pedido.NumeroCompromisso = pedido.NumeroRequisicao = null;
        var outra = servico.Validar(ctx, pedido);
        Assert.DoesNotContain(outra.Avisos, a => a.Contains("produto novo"));
        pedido.NumeroCompromisso = outra.Dados.NumeroCompromisso;
        pedido.NumeroRequisicao = outra.Dados.NumeroRequisicao;
        Assert.Null(servico.Gravar(ctx, pedido).Dados.Falhou);
        // After both saves, exactly one school product has this description.
        Assert.Single(new CatalogoSimplificado(ctx).ProdutosEscola().Values, "Limpeza do refeitório");

        var rdf = new PedidoRDF { NumeroCompromisso = gravado.NumeroCompromisso, Fornecedor = "Limpezas", DataRDF = "2026-03-28",
            Registos = new[] { 1, 2 }.Select(r => new PedidoRegistoRDF { Registo = r, NumeroFatura = "F" + r, TipoConta = "gastos", Conta = "6268", IdLancamentoTipo = 1 }).ToList() };
        var previaRdf = new RDFAcessService().Validar(ctx, rdf).Dados;
        rdf.IdCompromisso = previaRdf.IdCompromisso;
        rdf.NumeroRDF = previaRdf.NumeroRDF;
        for (int i = 0; i < 2; i++) rdf.Registos[i].NumeroRDF = previaRdf.Registos[i].NumeroRDF;
        // The records receive consecutive RDF numbers, starting at the number from the preview.
        Assert.Equal(new[] { previaRdf.NumeroRDF, previaRdf.NumeroRDF + 1 }, new RDFAcessService().Gravar(ctx, rdf).Dados.Registos.Select(r => r.NumeroRDF));
        // Once the ASE check answers no, validation refuses the simplified commitment.
        Assert.StartsWith("O compromisso simplificado só existe", servico.Validar(Contexto(false), pedido).Erros.Single());
    }
}
