/*
 * Covers RN records against the sample database: supplier and product lookups, reading and
 * creating an RN, moving it through cabimentar and autorizar with the effect on the rubric budget,
 * the budget-shortfall check, and the pure rules in RegrasRN. Creating an RN takes two calls:
 * Validar supplies the number, which is set on the request before Gravar. Contexts for year 2021
 * are refused with AntesDe2022.
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.Acessibilidade;
using Xunit;

[Collection("RN")]
public class RNTests
{
    private static ContextoOperacao Contexto(int ano = 2026)
    {
        BaseDadosExemplo.Garantir();
        return new ContextoOperacao { IdEscola = 1, Ano = ano, IdUtilizador = 1, Perfis = new[] { "CONTABILIDADE" }.ToList(), Acessos = ConfiguracaoAcessosVoz.Obter() };
    }

    private static PedidoRN Pedido(string estado, int idProduto, double quantidade)
    {
        return new PedidoRN { IdFornecedor = 1, Estado = estado, Data = "2026-03-09", DataEstado = "2026-03-12", DataCabimento = "2026-03-10",
            Linhas = new List<PedidoLinhaRN> { new PedidoLinhaRN { IdProduto = idProduto, Quantidade = quantidade } } };
    }

    private static int Criar(ContextoOperacao ctx, PedidoRN pedido)
    {
        // Validar assigns the next number, and Gravar returns the number actually written, which
        // callers use to read the RN back.
        pedido.Numero = new RNAcessService().Validar(ctx, pedido).Dados.Numero;
        return new RNAcessService().Gravar(ctx, pedido).Dados.Numero;
    }

    [Fact]
    public void ConsultarEGravarRN()
    {
        var ctx = Contexto();
        var servico = new RNAcessService();
        Assert.Equal("Papelaria Central, Lda", servico.Fornecedores(ctx, "PAPEL").Dados.Single().Nome);
        var encadernacao = servico.Produtos(ctx, 1).Dados.First();
        Assert.Equal(new object[] { "Encadernação", 2.0, 1, "02.02.25" }, new object[] { encadernacao.Nome, encadernacao.PrecoUnitario, encadernacao.FolioSugerido, encadernacao.RubricaSugerida });
        var primeira = servico.Obter(ctx, 1).Dados;
        Assert.Equal(new object[] { 24.6, "sem", "" }, new object[] { primeira.Total, primeira.Estado, primeira.ForaDaVoz });
        Assert.Contains(servico.PorEstado(ctx, "por cabimentar", 1).Dados.Itens, i => i.Numero == 1 && i.Fornecedor == "Papelaria Central, Lda");

        var pedido = Pedido("sem cabimento", 1, 3);
        // Three units at 4.2 make 12.6, and the expected line total of 15.5 equals 12.6 × 1.23 =
        // 15.498 rounded to two places. The same factor gives 20 × 1.23 = 24.6 for RN 1.
        pedido.Linhas[0].PrecoUnitario = 4.2;
        pedido.Linhas[0].Folio = "1";
        var linha = servico.Obter(ctx, Criar(ctx, pedido)).Dados.Linhas.Single();
        Assert.Equal(new object[] { "02.01.21", 15.5, false }, new object[] { linha.Rubrica, linha.Total, linha.Cabimentada });
        // In a 2021 context both validating this request and reading RN 1 fail with AntesDe2022
        // alone.
        Assert.Equal(RegrasRN.AntesDe2022, servico.Validar(Contexto(2021), pedido).Erros.Single());
        Assert.Equal(RegrasRN.AntesDe2022, servico.Obter(Contexto(2021), 1).Erros.Single());
    }

    [Fact]
    public void CabimentarEAutorizarComLancamentos()
    {
        var ctx = Contexto();
        // The 600 units give the 1476 total that the autorizar preview reports as the amount to
        // move.
        int numero = Criar(ctx, Pedido("sem cabimento", 2, 600));
        var servico = new RNEstadoAcessService();
        Assert.Equal("cabimentada", servico.Gravar(ctx, new PedidoEstadoRN { Numero = numero, Estado = "cabimentar", Data = "2026-03-15" }).Dados.Estado);
        var autorizar = new PedidoEstadoRN { Numero = numero, Estado = "autorizar", Data = "2026-03-16" };
        var previa = servico.Validar(ctx, autorizar).Dados;
        // The preview reports the state before and after the change and the total affected, and
        // writes nothing.
        Assert.Equal(new object[] { "cabimentada", "autorizada", 1476.0 }, new object[] { previa.EstadoAntes, previa.EstadoDepois, previa.TotalAMudar });
        Assert.Equal("autorizada", servico.Gravar(ctx, autorizar).Dados.Estado);
        var rubrica = new OrcamentoConsultaAcessService().Rubricas(ctx, "1", "02.02.25").Dados.Single();
        // After cabimentar and autorizar, rubric 02.02.25 of folio 1 shows 1500 budgeted, 1476
        // committed, and 1500 − 1476 = 24 available.
        Assert.Equal(new[] { 1500.0, 1476.0, 24.0 }, new[] { rubrica.Orcamentado, rubrica.Cabimentado, rubrica.Disponivel });
        // Asking to cabimentar again is refused with a message that names the current state.
        Assert.Equal("A RN nº " + numero + " já está cabimentada.", servico.Validar(ctx, new PedidoEstadoRN { Numero = numero, Estado = "cabimentar" }).Erros.Single());
    }

    [Fact]
    public void SemOrcamentoBastanteNaoCabimenta()
    {
        // Requesting the cabimentada state straight away for 1000 units needs 2460, more than the
        // rubric holds. The shortfall is listed with type reforco, and SemFaltaDeOrcamento is the
        // last error.
        var resultado = new RNAcessService().Validar(Contexto(), Pedido("cabimentada", 2, 1000));
        Assert.False(resultado.Sucesso);
        Assert.Equal(new object[] { 2460.0, "reforco" }, new object[] { resultado.Dados.Faltas.Single().Necessario, resultado.Dados.Faltas.Single().Tipo });
        Assert.Equal(RNAcessService.SemFaltaDeOrcamento, resultado.Erros.Last());
    }

    [Fact]
    public void RegrasDoEstadoEDasOpcoes()
    {
        // Ler returns the first state mentioned in free text, regardless of capitals, and the noun
        // "Autorização" counts as autorizada. "sem autorização" gives null.
        Assert.Equal(new EstadoRN?[] { EstadoRN.SemCabimento, null, EstadoRN.Cabimentada, EstadoRN.Autorizada },
            new[] { RegrasRN.Ler("sem cabimento, autorizada"), RegrasRN.Ler("sem autorização"), RegrasRN.Ler("cabimentada, não autorizada"), RegrasRN.Ler("Autorização") });
        var cabimentada = new LinhaRNVoz { Total = 10, Cabimentada = true };
        var autorizada = new LinhaRNVoz { Total = 5, Cabimentada = true, Autorizada = true };
        // Cabimentada, autorizada and default lines together give Parcial. Autorizada plus a
        // default line gives Autorizada, so the default line does not lower the state.
        Assert.Equal(EstadoRN.Parcial, RegrasRN.EstadoDe(new[] { cabimentada, autorizada, new LinhaRNVoz() }));
        Assert.Equal(EstadoRN.Autorizada, RegrasRN.EstadoDe(new[] { autorizada, new LinhaRNVoz() }));
        Assert.Equal(new[] { EstadoRN.SemCabimento, EstadoRN.Cabimentada }, RegrasRN.Opcoes(new[] { "contabilidade" }, false, false));
        Assert.Equal(new[] { EstadoRN.SemCabimento }, RegrasRN.Opcoes(new[] { "Requisitante-AED", "SUPERVISOR" }, false, true));
        // The padded, lower-case profile name is still recognised.
        Assert.True(RegrasRN.PerfilASE(new[] { " contabilidade ase " }, false));
        // Gravar on a request whose number was never filled in by Validar answers with this
        // message.
        Assert.Equal("Valide a RN antes de gravar.", new RNAcessService().Gravar(Contexto(), Pedido("cabimentada", 2, 1)).Erros.Single());
        var semPermissao = Contexto();
        semPermissao.Perfis = new[] { "CONSULTA" }.ToList();
        // CONSULTA is refused at Validar, before any state change is looked at.
        Assert.Equal("Sem permissão para alterar relações de necessidades.", new RNEstadoAcessService().Validar(semPermissao, new PedidoEstadoRN { Numero = 1, Estado = "cabimentar" }).Erros.Single());
    }
}
