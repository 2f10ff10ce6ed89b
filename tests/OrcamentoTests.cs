/*
 * Exercises budget queries and changes against the sample database: listing folios with a
 * has-budget flag, listing budget lines by rubric, creating a budget for an existing or a new
 * folio, and writing initial and reinforcement values to a rubric. Each test first makes sure the
 * sample data exist, then builds a context for school 1, year 2026 and the CONTABILIDADE profile.
 * The services write to that shared data, so queries made later in a test see the writes made
 * earlier.
 */
using System.Linq;
using ContabilidadeDAL.Acessibilidade;
using Xunit;

public class OrcamentoTests
{
    private static ContextoOperacao Contexto()
    {
        BaseDadosExemplo.Garantir();
        return new ContextoOperacao { IdEscola = 1, Ano = 2026, Perfis = new[] { "CONTABILIDADE" }.ToList(), Acessos = ConfiguracaoAcessosVoz.Obter() };
    }

    [Fact]
    public void FoliosERubricasComDisponivel()
    {
        var ctx = Contexto();
        var servico = new OrcamentoConsultaAcessService();
        // Only the first two folios are compared, as number:flag pairs. Folio 1 has a budget and
        // folio 2 has none.
        Assert.Equal(new[] { "1:True", "2:False" }, servico.Folios(ctx).Dados.Take(2).Select(f => f.Numero + ":" + f.TemOrcamento));

        var todas = servico.Rubricas(ctx, "1", "").Dados;
        Assert.Equal(new[] { "02.01.21", "02.02.02", "02.02.25" }, todas.Select(r => r.Rubrica));
        // Disponivel is the budgeted amount minus the committed amount: 5000 − 1230 = 3770.
        Assert.Equal(new[] { 5000.0, 1230.0, 3770.0 }, new[] { todas[0].Orcamentado, todas[0].Cabimentado, todas[0].Disponivel });
        // The filter acts as a rubric-code prefix: "02.02" keeps the two lines under it, ids 2 and
        // 4, and drops 02.01.21.
        Assert.Equal(new[] { 2, 4 }, servico.Rubricas(ctx, "1", "02.02").Dados.Select(r => r.IdLinha));
        Assert.Equal("A rubrica 07 não existe no orçamento do fólio 1.", servico.Rubricas(ctx, "1", "07").Erros.Single());
        Assert.Equal("Não existe orçamento para o fólio 2 em 2026.", servico.Rubricas(ctx, "2", "").Erros.Single());
    }

    [Fact]
    public void OrcamentoNumFolioNomeadoOuNovo()
    {
        var ctx = Contexto();
        var servico = new OrcamentoFolioAcessService();
        Assert.False(servico.Validar(ctx, new PedidoOrcamentoFolio { Folio = "2" }).Dados.FolioNovo);
        // A folio that already has a budget is refused, and the message names that folio.
        Assert.Equal("Já existe um Orçamento com estes dados (fólio 1).", servico.Validar(ctx, new PedidoOrcamentoFolio { Folio = "1" }).Erros.Single());

        // With no folio number, the FF and activity numbers describe a folio that does not exist
        // yet. Gravar creates it with a budget, so the same request sent a second time hits the
        // duplicate rule.
        var novo = new PedidoOrcamentoFolio { NumeroFF = "513", NumeroAtividade = "181" };
        Assert.True(servico.Validar(ctx, novo).Dados.FolioNovo);
        var criado = servico.Gravar(ctx, novo).Dados;
        Assert.Contains(new OrcamentoConsultaAcessService().Folios(ctx).Dados, f => f.Numero == criado.Folio && f.TemOrcamento);
        Assert.Equal("Já existe um Orçamento com estes dados (fólio " + criado.Folio + ").", servico.Gravar(ctx, novo).Erros.Single());
    }

    [Fact]
    public void ValorNaRubricaComLancamentos()
    {
        var ctx = Contexto();
        var servico = new ValorOrcamentoAcessService();
        var inicial = new PedidoValorOrcamento { Folio = "1", Rubrica = "02.02.02", Valor = 800, Data = "2026-03-02" };
        Assert.Equal(800, servico.Gravar(ctx, TipoValorOrcamento.InicialDespesa, inicial).Dados.Disponivel);
        // Once the rubric holds an initial value, validating another one asks whether to replace
        // it or add to it.
        Assert.Equal("A rubrica já tem orçamento inicial de 800,00 €. Quer substituir ou acrescentar?", servico.Validar(ctx, TipoValorOrcamento.InicialDespesa, inicial).Erros.Single());
        inicial.Valor = 300;
        // With Acrescentar false, the 300 replaces the 800. The 50 reinforcement on line id 2 then
        // brings both the budgeted and the available amounts to 300 + 50 = 350.
        inicial.Acrescentar = false;
        Assert.True(servico.Gravar(ctx, TipoValorOrcamento.InicialDespesa, inicial).Sucesso);
        Assert.True(servico.Gravar(ctx, TipoValorOrcamento.Reforco, new PedidoValorOrcamento { Folio = "1", IdLinha = 2, Valor = 50, Data = "2026-03-05" }).Sucesso);
        var linha = new OrcamentoConsultaAcessService().Rubricas(ctx, "1", "02.02.02").Dados.Single();
        Assert.Equal(new[] { 350.0, 350.0 }, new[] { linha.Orcamentado, linha.Disponivel });

        // With 1230 already committed on 02.01.21, replacing the initial value with 1000 would
        // leave the budget below its commitments. Moving the date earlier instead gives only the
        // locked-month error.
        var abaixo = new PedidoValorOrcamento { Folio = "1", Rubrica = "02.01.21", Valor = 1000, Data = "2026-03-02", Acrescentar = false };
        Assert.Equal(ValidadorOrcamento.AbaixoDosCabimentos, servico.Validar(ctx, TipoValorOrcamento.InicialDespesa, abaixo).Erros.Single());
        abaixo.Data = "2026-01-10";
        Assert.Equal(ValidadorOrcamento.MesBloqueado, servico.Validar(ctx, TipoValorOrcamento.InicialDespesa, abaixo).Erros.Single());
    }
}
