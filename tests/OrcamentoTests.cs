using System.Linq;
using ContabilidadeDAL.Acessibilidade;
using Xunit;

public class OrcamentoTests
{
    [Fact]
    public void FoliosERubricasComDisponivel()
    {
        BaseDadosExemplo.Garantir();
        var ctx = new ContextoOperacao { IdEscola = 1, Ano = 2026, Perfis = new[] { "CONTABILIDADE" }.ToList(), Acessos = ConfiguracaoAcessosVoz.Obter() };
        var servico = new OrcamentoConsultaAcessService();
        Assert.Equal(new[] { "1:True", "2:False" }, servico.Folios(ctx).Dados.Select(f => f.Numero + ":" + f.TemOrcamento));

        var todas = servico.Rubricas(ctx, "1", "").Dados;
        Assert.Equal(new[] { "02.01.21", "02.02.02", "02.02.25" }, todas.Select(r => r.Rubrica));
        Assert.Equal(new[] { 5000.0, 1200.0, 3800.0 }, new[] { todas[0].Orcamentado, todas[0].Cabimentado, todas[0].Disponivel });
        Assert.Equal(new[] { 2, 4 }, servico.Rubricas(ctx, "1", "02.02").Dados.Select(r => r.IdLinha));
        Assert.Equal("A rubrica 07 não existe no orçamento do fólio 1.", servico.Rubricas(ctx, "1", "07").Erros.Single());
        Assert.Equal("Não existe orçamento para o fólio 2 em 2026.", servico.Rubricas(ctx, "2", "").Erros.Single());
    }
}
