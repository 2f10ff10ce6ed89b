/*
 * Tests receipts: finding a supplier by NIF, the create, search, edit and delete cycle against the
 * sample database, and the field rules of ValidadorRecibo. Creation and edits go through Validar
 * or ValidarEdicao before the matching write, and deletion goes through ValidarApagar before
 * Apagar.
 */
using System.Linq;
using ContabilidadeDAL.Acessibilidade;
using Xunit;

public class RecibosTests
{
    private static ContextoOperacao Contexto(string perfil)
    {
        BaseDadosExemplo.Garantir();
        return new ContextoOperacao { IdEscola = 1, Ano = 2026, Perfis = new[] { perfil }.ToList(), Acessos = ConfiguracaoAcessosVoz.Obter() };
    }

    [Fact]
    public void FornecedorPeloNif()
    {
        BaseDadosExemplo.Garantir();
        var servico = new EntidadesAcessService();
        // Spaces inside the NIF are accepted. A NIF that is valid but unknown succeeds with null
        // data, while one whose check digit is wrong gives the NIF error.
        Assert.Equal("Papelaria Central, Lda", servico.PorNif("501 234 560").Dados.Nome);
        var desconhecido = servico.PorNif("510000002");
        Assert.True(desconhecido.Sucesso);
        Assert.Null(desconhecido.Dados);
        Assert.Equal("NIF inválido.", servico.PorNif("501234561").Erros.Single());
    }

    [Fact]
    public void GravarPesquisarEditarEApagar()
    {
        var ctx = Contexto("CONTABILIDADE");
        var servico = new RecibosAcessService();
        var pedido = new PedidoRecibo { Nif = "509876544", Descricao = "Limpeza", Valor = 80.456, Forma = "c", NumeroCheque = "77", Data = "2026-12-01" };
        Assert.Equal("Limpezas do Norte, SA", servico.Validar(ctx, pedido).Dados.Nome);
        var criado = servico.Gravar(ctx, pedido).Dados;
        // It is numbered 3, matching the three receipts the search then counts.
        Assert.Equal("3", criado.Numero);

        // A page size of 2 over 3 receipts gives 2 pages, with ids in descending order.
        // SomaValores is expected to be 245.96.
        var pagina = servico.Pesquisar(ctx, new FiltroRecibos { Tamanho = 2 }).Dados;
        Assert.Equal(new[] { criado.IdRecibo, 2 }, pagina.Itens.Select(r => r.IdRecibo));
        Assert.Equal(new[] { 3, 2 }, new[] { pagina.Total, pagina.TotalPaginas });
        Assert.Equal(245.96, pagina.SomaValores);
        Assert.Equal(1, servico.Pesquisar(ctx, new FiltroRecibos { Texto = "papelaria" }).Dados.Itens.Single().IdRecibo);

        // Changing the number to one already in use is refused.
        Assert.Equal("Já existe este Número de Recibo.", servico.ValidarEdicao(ctx, new PedidoEdicaoRecibo { IdRecibo = criado.IdRecibo, Numero = "1" }).Erros.Single());
        // An edit that sets only Valor leaves the cheque number and date as they were.
        Assert.True(servico.GravarEdicao(ctx, new PedidoEdicaoRecibo { IdRecibo = criado.IdRecibo, Valor = 90 }).Sucesso);
        var editado = servico.Obter(ctx, criado.IdRecibo).Dados;
        Assert.Equal(new object[] { 90.0, "77", "2026-12-01" }, new object[] { editado.Valor, editado.NumeroCheque, editado.Data });

        // Deletion is validated with a warning rather than an error, and after Apagar the receipt
        // can no longer be read.
        Assert.Equal(RecibosAcessService.AvisoApagar, servico.ValidarApagar(ctx, new PedidoApagarRecibo { IdRecibo = criado.IdRecibo }).Avisos.Single());
        Assert.True(servico.Apagar(ctx, new PedidoApagarRecibo { IdRecibo = criado.IdRecibo }).Sucesso);
        Assert.False(servico.Obter(ctx, criado.IdRecibo).Sucesso);
    }

    [Fact]
    public void RegrasDoRecibo()
    {
        // Every bad field is reported, in field order, instead of stopping at the first; a
        // day-first dashed date is rejected.
        var erros = ValidadorRecibo.Validar(new PreviaRecibo { Numero = "", Data = "01-02-2026", Nif = "123", Nome = "", Forma = "X" }, true);
        Assert.Equal(new[] { "Número de Recibo inválido.", "Data do Recibo inválida.", "NIF inválido.", "Nome Entidade inválido.", "Forma de Pagamento inválida." }, erros);
        Assert.Equal("Sem permissão para criar recibos.", new RecibosAcessService().Validar(Contexto("CONSULTA"), new PedidoRecibo()).Erros.Single());
    }
}
