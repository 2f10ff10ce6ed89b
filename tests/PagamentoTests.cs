/*
 * Runs the payment path against the sample database. A simplified commitment is written together
 * with its RDF, the RDF is authorised, and it is then paid on a numbered cash-sheet document. Each
 * service is used in two steps: Validar returns a preview, its numbers and ids are copied into the
 * request, and only then does Gravar write it. xUnit does not run tests in the same collection in
 * parallel, so these writes do not overlap with RNTests.
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.Acessibilidade;
using Xunit;

/// <summary>Payment authorisation and payment, each on an RDF of its own simplified commitment (RN collection: shared numbering).</summary>
[Collection("RN")]
public class PagamentoTests
{
    private static ContextoOperacao Contexto()
    {
        BaseDadosExemplo.Garantir();
        // The ASE check is replaced by a delegate that always answers true.
        return new ContextoOperacao { IdEscola = 1, Ano = 2026, IdUtilizador = 1, Perfis = new[] { "CONTABILIDADE" }.ToList(), Acessos = ConfiguracaoAcessosVoz.Obter(), VerificarTemAse = () => true };
    }

    /// <summary>A simplified commitment of one record written with its RDF; gives the RDF number.</summary>
    private static int RDFPorAutorizar(ContextoOperacao ctx, double valor)
    {
        // The invoice number is built from the value, so the calls with 60, 70 and 80 each get
        // their own.
        var pedido = new PedidoCompromissoSimplificado { IdFornecedor = 2, DataCompromisso = "2026-03-20", DataRequisicao = "2026-03-20", DataRDF = "2026-03-28",
            Registos = new List<PedidoRegistoSimplificado> { new PedidoRegistoSimplificado { Descricao = "Limpeza", Valor = valor, Folio = 4, Rubrica = "02.02.25", Requisitante = "Secretaria",
                Rdf = new PedidoRDFCriacao { NumeroFatura = "F" + valor, TipoConta = "gastos", Conta = "6268", IdLancamentoTipo = 1 } } } };
        var servico = new CompromissoSimplificadoAcessService();
        // The preview assigns the commitment, requisition and RDF numbers, the posting date, and
        // the folio and classification ids, and each of these is handed back to Gravar.
        var previa = servico.Validar(ctx, pedido).Dados;
        pedido.NumeroCompromisso = previa.NumeroCompromisso;
        pedido.NumeroRequisicao = previa.NumeroRequisicao;
        pedido.DataLancamentos = previa.DataLancamentos;
        pedido.Registos[0].IdFolio = previa.Registos[0].IdFolio;
        pedido.Registos[0].IdClassificacao = previa.Registos[0].IdClassificacao;
        pedido.Registos[0].Rdf.NumeroRDF = previa.Registos[0].Rdf.NumeroRDF;
        return servico.Gravar(ctx, pedido).Dados.Gravados.Single().NumeroRDF;
    }

    /// <summary>
    /// Follows the same preview-then-write steps for one RDF and returns the whole result, so
    /// callers can read either Dados or Erros.
    /// </summary>
    private static ResultadoOperacao<AutorizacaoGravada> Autorizar(ContextoOperacao ctx, int rdf)
    {
        var servico = new AutorizacaoAcessService();
        var pedido = new PedidoAutorizacao { Data = "2026-03-30", Compromissos = new List<PedidoCompromissoPagamento> { new PedidoCompromissoPagamento { NumeroRDF = rdf } } };
        var previa = servico.Validar(ctx, pedido).Dados;
        pedido.NumeroAutorizacao = previa.NumeroAutorizacao;
        pedido.Compromissos[0].IdCompromisso = previa.Compromissos[0].IdCompromisso;
        return servico.Gravar(ctx, pedido);
    }

    [Fact]
    public void AutorizarPagamento()
    {
        var ctx = Contexto();
        int rdf = RDFPorAutorizar(ctx, 60);
        var servico = new AutorizacaoAcessService();
        // The pending list, filtered by a supplier text and the RDF number, shows the RDF with the
        // 60 total it was written with.
        Assert.Contains(servico.PorAutorizar(ctx, "limpezas", rdf.ToString(), 1).Dados.Itens, i => i.NumeroRDF == rdf && i.TotalComIva == 60);
        var gravada = Autorizar(ctx, rdf).Dados;
        // Falhou being null means no commitment in the batch failed.
        Assert.Equal(new object[] { rdf, null }, new object[] { gravada.Compromissos.Single().NumeroRDF, gravada.Falhou });
        Assert.True(gravada.NumeroAutorizacao > 0);
        // Once authorised, the RDF drops off the pending list, and validating a second
        // authorisation of it returns errors.
        Assert.DoesNotContain(servico.PorAutorizar(ctx, "", "", 1).Dados.Itens, i => i.NumeroRDF == rdf);
        Assert.NotEmpty(servico.Validar(ctx, new PedidoAutorizacao { Data = "2026-03-30", Compromissos = new List<PedidoCompromissoPagamento> { new PedidoCompromissoPagamento { NumeroRDF = rdf } } }).Erros);
    }

    [Fact]
    public void PagarNaFolhaDeCofre()
    {
        var ctx = Contexto();
        int rdf = RDFPorAutorizar(ctx, 70);
        Autorizar(ctx, rdf);
        var servico = new PagamentoAcessService();
        Assert.Contains(servico.PorPagar(ctx, "limpezas", "", 1).Dados.Itens, i => i.NumeroRDF == rdf);
        var pedido = new PedidoPagamento { Forma = "transferência", NumeroMovimento = "TRF-1", Descricao = "Limpezas", Data = "2026-03-31",
            Compromissos = new List<PedidoCompromissoPagamento> { new PedidoCompromissoPagamento { NumeroRDF = rdf } } };
        var previa = servico.Validar(ctx, pedido).Dados;
        // The preview holds two postings: an account formed from 2211000 followed by 2, which
        // matches IdFornecedor 2 in the commitment, then account 121.
        Assert.Equal(new[] { "2211000" + 2, "121" }, previa.Lancamentos.Select(l => l.Conta));
        pedido.NumeroDocumento = previa.NumeroDocumento;
        pedido.Compromissos[0].IdCompromisso = previa.Compromissos[0].IdCompromisso;
        pedido.Compromissos[0].TotalComIva = previa.Compromissos[0].TotalComIva;
        var pago = servico.Gravar(ctx, pedido).Dados;
        // The payment total equals the 70 of the RDF it settles.
        Assert.Equal(new object[] { previa.NumeroDocumento, 70.0, null }, new object[] { pago.NumeroDocumento, pago.Total, pago.Falhou });
        Assert.DoesNotContain(servico.PorPagar(ctx, "", "", 1).Dados.Itens, i => i.NumeroRDF == rdf);

        // A document dated before the one just written takes its number, and that one moves up.
        int anterior = RDFPorAutorizar(ctx, 80);
        Autorizar(ctx, anterior);
        // This payment is dated one day before the first one, so the preview gives it the first
        // payment's number and reports one later sheet to renumber.
        pedido.Data = "2026-03-30";
        pedido.Compromissos = new List<PedidoCompromissoPagamento> { new PedidoCompromissoPagamento { NumeroRDF = anterior } };
        previa = servico.Validar(ctx, pedido).Dados;
        Assert.Equal(new[] { pago.NumeroDocumento, 1 }, new[] { previa.NumeroDocumento, previa.FolhasPosteriores });
        pedido.NumeroDocumento = previa.NumeroDocumento;
        pedido.Compromissos[0].IdCompromisso = previa.Compromissos[0].IdCompromisso;
        pedido.Compromissos[0].TotalComIva = previa.Compromissos[0].TotalComIva;
        Assert.Null(servico.Gravar(ctx, pedido).Dados.Falhou);
        // Let N be the first payment's number. The earlier payment takes N and the first payment
        // moves to N + 1, so the next free number is N + 2, which is why one is taken away on the
        // right.
        Assert.Equal(pago.NumeroDocumento + 1, new CatalogoPagamentos(ctx).ProximoNumeroDocumento(new System.DateTime(2026, 3, 31)) - 1);
    }
}
