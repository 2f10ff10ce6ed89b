/*
 * Unit tests for the attempt limiter, session policy and idempotency register, using fixed dates
 * and a lambda clock that reads a local variable, so reassigning that variable moves time.
 */
using System;
using ContabilidadeDAL.Acessibilidade;
using Xunit;

public class SessaoTests
{
    [Fact]
    public void LimiteTentativasBloqueiaAteAoFimDoPrazo()
    {
        var agora = new DateTime(2026, 1, 5, 10, 0, 0);
        var limite = new LimiteTentativas(3, TimeSpan.FromMinutes(15), () => agora);
        for (int i = 0; i < 3; i++) limite.RegistarFalha(" Ana ");
        // The name should match regardless of surrounding spaces and letter case.
        Assert.True(limite.EstaBloqueado("ANA"));
        agora = agora.AddMinutes(15);
        Assert.False(limite.EstaBloqueado("ana"));
        // At exactly 15 minutes the name is unblocked and its expired entry is removed.
        Assert.Equal(0, limite.NumeroEntradas);
    }

    [Fact]
    public void PoliticaSessaoLimitaARenovacaoEOAno()
    {
        var inicio = new DateTime(2026, 1, 5, 8, 0, 0);
        // Renewing 7 hours after the start should give an expiry of the start plus 12 hours.
        Assert.Equal(inicio.AddHours(12), PoliticaSessao.NovaExpiracao(inicio.AddHours(7), inicio));
        Assert.False(PoliticaSessao.DeveRenovar(inicio.AddHours(8), inicio.AddMinutes(5), inicio));
        Assert.True(PoliticaSessao.DeveRenovar(inicio.AddHours(8), inicio.AddMinutes(10), inicio));
        Assert.Equal(2025, PoliticaSessao.AnoDoPedido(" 2025 ", 2024));
        // With 2024 as the current year, both 2017 and a negative year give null.
        Assert.Null(PoliticaSessao.AnoDoPedido("2017", 2024));
        Assert.Null(PoliticaSessao.AnoDoPedido("-2020", 2024));
        Assert.Equal(64, PoliticaSessao.ResumoToken("x").Length);
    }

    [Fact]
    public void IdempotenciaRepeteOResultadoGuardadoSoDosSucessos()
    {
        var agora = new DateTime(2026, 1, 5, 10, 0, 0);
        var registo = new RegistoIdempotencia(TimeSpan.FromMinutes(10), () => agora);
        int corridas = 0;
        Func<ResultadoOperacao<int>> ok = () => ResultadoOperacao<int>.Ok(++corridas);
        Assert.Equal(1, registo.Executar("k", ok).Dados);
        Assert.Equal(1, registo.Executar("k", ok).Dados);
        registo.Executar("k2", () => { corridas++; return ResultadoOperacao<int>.Falha("x"); });
        registo.Executar("k2", () => { corridas++; return ResultadoOperacao<int>.Falha("x"); });
        // Failures are not stored, so both k2 calls ran: 1 run for k plus 2 for k2.
        Assert.Equal(3, corridas);
        agora = agora.AddMinutes(10);
        // At exactly 10 minutes the k entry has expired, so ok runs again and returns 4.
        Assert.Equal(4, registo.Executar("k", ok).Dados);
    }
}
