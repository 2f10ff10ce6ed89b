/*
 * Each case passes hand-built lists or DTOs straight to static helpers, then reads either the
 * return value or the message appended to a shared error list. Covered are the split of an
 * analytic cost, choosing a posting type by text, the budget shortfall, choosing a commitment by
 * number, the accounts allowed for each RDF account type, payment forms, and the funds check
 * before authorisation.
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.Acessibilidade;
using ContabilidadeDAL.DALDTOs;
using Xunit;

/// <summary>The rules the commitment, RDF, authorisation and payment flows rest on, without the database.</summary>
public class RegrasTests
{
    [Fact]
    public void AnaliticaRepartidaEEscolhida()
    {
        var tres = Enumerable.Range(0, 3).Select(i => new LinhaAnaliticaVoz { CodNivel5 = "91" + i, NumAlunos = 1 }).ToList();
        // 100 split over three equal lines gives 33.34, 33.33 and 33.33: the cent left over from
        // rounding goes to the first line, so the parts still add up to 100.
        Assert.Equal(new[] { 33.34, 33.33, 33.33 }, AnaliticaRDF.Repartir(100, tres).Select(l => l.Custo));

        var tipos = new List<LancamentoTipoVoz> { new LancamentoTipoVoz { Id = 1, Sigla = "FUNC", Nome = "Funcionamento" }, new LancamentoTipoVoz { Id = 2, Sigla = "FUNCSEC", Nome = "Funcionamento do secundário" } };
        var erros = new List<string>();
        // A sigla matched without regard to case wins. Otherwise a name prefix must fit exactly
        // one type: "funcionamento do" fits only id 2, while "Funcion" fits both, returns null and
        // appends a message listing them.
        Assert.Equal(1, AnaliticaRDF.Escolher(tipos, "func", erros).Id);
        Assert.Equal(2, AnaliticaRDF.Escolher(tipos, "funcionamento do", erros).Id);
        Assert.Null(AnaliticaRDF.Escolher(tipos, "Funcion", erros));
        Assert.StartsWith("Há vários lançamentos-tipo com Funcion: FUNC - Funcionamento; FUNCSEC", erros.Last());
    }

    [Fact]
    public void OrcamentoECompromissoDoNumero()
    {
        // The results fit 1500 − 800 = 700 and 900 − 700 = 200. With 600 as the first argument,
        // which is below 700, the second item is 0.
        Assert.Equal(System.Tuple.Create(700.0, 200.0), CatalogoRDF.FaltaOrcamento(900, 1000, 1500, 800));
        Assert.Equal(0.0, CatalogoRDF.FaltaOrcamento(600, 1000, 1500, 800).Item2);

        var todos = new List<DTOEncargo>
        {
            new DTOEncargo { PK_Encargo = 1, FK_Fornecedor = 1, Nome_Fornecedor = "Papelaria Central", Valor_TotalComIva = 10, _KeyEncargoSimplificado = "" },
            new DTOEncargo { PK_Encargo = 2, FK_Fornecedor = 2, Nome_Fornecedor = "Limpezas do Norte", Valor_TotalComIva = 20, _KeyEncargoSimplificado = "" }
        };
        var erros = new List<string>();
        // Both commitments numbered 7 lack an RDF, so with no supplier hint nothing is chosen and
        // the message asks for one; the hint "limpezas" picks PK 2.
        Assert.Null(CatalogoRDF.EscolherDoNumero(todos, 7, erros));
        Assert.Equal("Há vários compromissos com o nº 7 sem RDF, de Papelaria Central e de Limpezas do Norte: diga o fornecedor.", erros.Single());
        Assert.Equal(2, CatalogoRDF.EscolherDoNumero(todos, 7, erros, "limpezas").PK_Encargo);
        // Once PK 2 has an RDF number it no longer qualifies, leaving PK 1 as the only match.
        todos[1].Numero_RDF = 4;
        Assert.Equal(1, CatalogoRDF.EscolherDoNumero(todos, 7, erros).PK_Encargo);
        var anulado = new List<DTOEncargo> { new DTOEncargo { PK_Encargo = 3, _KeyEncargoSimplificado = "" } };
        Assert.Null(CatalogoRDF.EscolherDoNumero(anulado, 8, erros));
        Assert.Equal("O compromisso nº 8 está anulado, ligado à ASE ou é extra-orçamental.", erros.Last());
    }

    [Fact]
    public void ContasDoRDFPorTipo()
    {
        Assert.True(RegrasRDF.ContaAceite("ativo", "43.6.1"));
        Assert.False(RegrasRDF.ContaAceite("ativo", "438"));
        Assert.False(RegrasRDF.ContaAceite("existencias", "32"));
        Assert.Equal("ativo", RegrasRDF.TipoContaPorDefeito("07.01.07"));
        // Spaces, capitals and the accent are ignored, but "ativos" is not accepted as "ativo".
        Assert.Equal("existencias", PreparacaoRDF.TipoConta(" Existências "));
        Assert.Null(PreparacaoRDF.TipoConta("ativos"));
    }

    [Fact]
    public void FormaDePagamentoEFundos()
    {
        // Form names match without regard to accents or capitals. Numerário with a third argument
        // of 2 gives NumerarioVarios, a cheque with a blank number gives ChequeSemNumero, and an
        // unknown form gives null.
        Assert.Equal(10, RegrasPagamento.Forma("Numerário").IdTipoMovimento);
        Assert.Equal(RegrasPagamento.NumerarioVarios, RegrasPagamento.ValidarForma(RegrasPagamento.Forma("numerario"), "", 2).Single());
        Assert.Equal(RegrasPagamento.ChequeSemNumero, RegrasPagamento.ValidarForma(RegrasPagamento.Forma("cheque"), " ", 1).Single());
        Assert.Null(RegrasPagamento.Forma("multibanco"));

        var lote = new[] { 12, 15 }.Select(n => new EstadoPagamentoVoz { NumeroRDF = n, IdFolio = 1, IdClassificacao = 3, FF = "311", Atividade = "181", TotalComIva = 100 }).ToList();
        lote.Add(new EstadoPagamentoVoz { NumeroRDF = 16, IdFolio = 1, IdClassificacao = 4, TotalComIva = 50 });
        // Classification 3 has 150 of funds against the 100 + 100 of RDF 12 and 15, so both are
        // flagged; classification 4 has 50 against 50 and passes.
        var semFundos = RegrasAutorizacao.SemFundos(lote, (folio, classificacao) => classificacao == 3 ? 150 : 50);
        Assert.Equal(new[] { 12, 15 }, semFundos.Select(s => s.NumeroRDF));
        Assert.StartsWith("Atenção: não há fundos para os RDF 12 e 15 (despesa 200,00", AutorizacaoAcessService.AvisosFundos(semFundos).Single());
        // When only one item in the lot has an authorisation number, the supplied 9 is used rather
        // than that item's 5.
        Assert.Equal(9, RegrasAutorizacao.NumeroDoLote(new[] { new EstadoPagamentoVoz { NumeroAutorizacao = 5 }, new EstadoPagamentoVoz() }, 9));
    }
}
