/*
 * Checks menu permissions decided from access rows read from the sample database. It also covers
 * the fallbacks for the CONSULTA profile, for a context with no access list and for an Inovar
 * user, plus the caching of the ASE check. Verificar returns null when an action is allowed;
 * otherwise it returns the refusal text passed in, or SemPermissoesLidas when no access rows were
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.Acessibilidade;
using Xunit;

public class PermissoesTests
{
    private static ContextoOperacao Contexto(params string[] perfis)
    {
        BaseDadosExemplo.Garantir();
        return new ContextoOperacao { IdEscola = 1, Ano = 2026, Perfis = perfis.ToList(), Acessos = ConfiguracaoAcessosVoz.Obter() };
    }

    [Fact]
    public void AcessosLidosDaBaseDecidemOMenu()
    {
        var ctx = Contexto("TESOURARIA");
        // TESOURARIA has two rows. With them it may view Compromissos but not create there, and it
        // may save on Recibos.
        Assert.Equal(2, ctx.Acessos.Count(a => a.NomePerfil == "TESOURARIA"));
        Assert.Equal("não", PermissoesMenuVoz.Verificar(ctx, "Movimentos", "Compromissos", AcaoMenu.Criar, "não"));
        Assert.Null(PermissoesMenuVoz.Verificar(ctx, "Movimentos", "Compromissos", AcaoMenu.Ver, "não"));
        Assert.Null(PermissoesMenuVoz.Verificar(ctx, "Movimentos", "Recibos", AcaoMenu.Gravar, "não"));
        Assert.Null(PermissoesMenuVoz.Verificar(Contexto("CONTABILIDADE"), "Movimentos", "Compromissos", AcaoMenu.Apagar, "não"));
    }

    [Fact]
    public void ConsultaSemAcessosEInovar()
    {
        var consulta = Contexto("CONSULTA");
        // With the last argument true, CONSULTA may view a screen it has no rows for but may not
        // save there.
        Assert.Equal("não", PermissoesMenuVoz.Verificar(consulta, "Movimentos", "Outro", AcaoMenu.Gravar, "não", true));
        Assert.Null(PermissoesMenuVoz.Verificar(consulta, "Movimentos", "Outro", AcaoMenu.Ver, "não", true));
        var semAcessos = new ContextoOperacao { Perfis = new List<string> { "TESOURARIA" } };
        // A context without an access list yields SemPermissoesLidas instead of the caller's
        // refusal text, and setting UtilizadorInovar then lets even Apagar through.
        Assert.Equal(PermissoesMenuVoz.SemPermissoesLidas, PermissoesMenuVoz.Verificar(semAcessos, "Movimentos", "Recibos", AcaoMenu.Ver, "não"));
        semAcessos.UtilizadorInovar = true;
        Assert.Null(PermissoesMenuVoz.Verificar(semAcessos, "Movimentos", "Recibos", AcaoMenu.Apagar, "não"));
        Assert.Equal(new[] { " supervisor" }, PermissoesVoz.PerfilAtivo(new[] { "", "CONTABILIDADE", " supervisor" }));
    }

    [Fact]
    public void TemAseGuardaOPositivoEVoltaAVerificarONegativo()
    {
        var agora = new DateTime(2026, 1, 5, 10, 0, 0);
        bool resposta = false;
        int verificacoes = 0;
        // Trace: the first read calls the check and gets false. At +4 minutes the false is reused
        // without a call. At +5 minutes the check runs again and returns true. Later reads keep
        // true without a third call.
        var verificacao = new VerificacaoTemAse(() => { verificacoes++; return resposta; }, TimeSpan.FromMinutes(5), () => agora);
        var ctx = new ContextoOperacao { VerificarTemAse = verificacao.Obter };
        Assert.False(ctx.TemAse);
        resposta = true;
        agora = agora.AddMinutes(4);
        Assert.False(ctx.TemAse);
        agora = agora.AddMinutes(1);
        Assert.True(ctx.TemAse);
        resposta = false;
        Assert.True(ctx.TemAse);
        Assert.Equal(2, verificacoes);
    }
}
