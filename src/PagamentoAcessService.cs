/*
 * Handles voice payments, on the cash sheet, of commitments that already have an RDF. PorPagar
 * lists the pending ones. Validar builds a preview and writes nothing. Gravar repeats the same
 * preparation under a static lock and then writes. Every public entry point first calls Acesso.
 * Preparar is the shared core: it runs ValidarPedido, reads the commitments either by the
 * identifiers given or as every pending one of a supplier, checks batch, date, document number,
 * postings and accounts, and returns both the preview and a private Preparado. GravarPreparado
 * consumes that Preparado and, after writing, rereads the database to confirm the document number
 * and which commitments got linked to a cash sheet.
 */
namespace ContabilidadeDAL.Acessibilidade
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Globalization;

using ContabilidadeDAL.DAL;

// Pagamento por voz, na folha de cofre, de compromissos que já têm RDF: valida o pedido, prepara
// os lançamentos do pagamento e grava-os, confirmando depois que os RDF ficaram pagos.
public class PagamentoAcessService
{
    public const string AntesDe2022 = "Nesta versão a voz só paga na folha de cofre a partir de 2022.";
    public const string SemPermissao = "Sem permissão para pagar na folha de cofre.";
    public const string PedidoVazio = "Pedido vazio.";
    public const string DigaQual = "Diga o número do RDF ou do compromisso, ou o fornecedor.";
    public const string DataInvalida = "Data inválida. Diga a data como dia, mês e ano.";
    public const string FormaDesconhecida = "Forma de pagamento desconhecida; diga cheque, transferência ou numerário.";
    /// <summary>
    /// Format strings take one argument: a date for DiaUtil, the new document number for
    /// NumeroMudou, the supplier name for SemPendentes, a commitment or RDF number for SemRDF and
    /// Transicao, and a comma-separated list for ContasInvalidas.
    /// </summary>
    public const string DiaUtil = "O dia útil anterior é {0}.";
    public const string NumeroMudou = "O número do documento passou a {0}.";
    public const string SemPendentes = "O fornecedor {0} não tem RDF autorizados por pagar neste ano.";
    public const string SemRDF = "O compromisso {0} ainda não tem RDF; não se pode pagar.";
    public const string Transicao = "O RDF {0} é de um compromisso de transição; trate-o no ecrã.";
    public const string ContasInvalidas = "Contas Inválidas: {0}";
    public const string ErroLancamentos = "Não consegui preparar os lançamentos do pagamento; trate-o no ecrã.";
    public const string ErroValidar = "Não foi possível validar o pagamento; tente de novo.";
    public const string ErroLer = "Não foi possível ler os compromissos por pagar; tente de novo.";
    /// <summary>
    /// Used when the write returned no error but the reread in GravarPreparado could not confirm
    /// every commitment of the preview as linked to a cash sheet.
    /// </summary>
    public const string NaoConfirmado = "A folha de cofre ficou gravada, mas não confirmei que todos os RDF ficaram pagos; veja a folha de cofre no ecrã.";
    public const string PagamentoIncompleto = "Há um pagamento anterior que ficou incompleto; resolva-o no ecrã da folha de cofre antes de pagar por voz.";
    public const string SoNoEcra = "Pagamentos a clientes, alunos ou pessoal fazem-se no ecrã.";
    public const string NumeroChequeLongo = "O número do cheque é demasiado longo; diga no máximo 50 caracteres.";
    public const string NumeroMovimentoLongo = "O número do movimento é demasiado longo; diga no máximo 50 caracteres.";
    public const string DescricaoLonga = "A descrição da transferência é demasiado longa; diga no máximo 232 caracteres.";
    /// <summary>
    /// Limits on trimmed text checked in ValidarPedido: MaximoNumero for both cheque and movement
    /// numbers, MaximoDescricao for the transfer description.
    /// </summary>
    public const int MaximoNumero = 50;
    public const int MaximoDescricao = 232;
    /// <summary>
    /// Menu group and name whose Criar permission Acesso checks through
    /// PermissoesMenuVoz.Verificar.
    /// </summary>
    public const string GrupoMenu = "Movimentos";
    public const string NomeMenu = "Folha de Cofre";

    /// <summary>
    /// Clock used only to pick the default payment date in Preparar when the request has no date.
    /// </summary>
    private readonly Func<DateTime> _hoje;

    public PagamentoAcessService() : this(null)
    {
    }

    public PagamentoAcessService(Func<DateTime> hoje)
    {
        // A null clock falls back to DateTime.Today, which is what the parameterless constructor
        // ends up using.
        _hoje = hoje ?? (() => DateTime.Today);
    }

    // Só paga na folha de cofre a partir de 2022.
    public static string Acesso(ContextoOperacao ctx)
    {
        // Checks run in order: session year, then the profile test, then menu permission; the
        // first refusal message is returned, and callers treat a null result as access granted.
        if (ctx.Ano < 2022) return AntesDe2022;
        if (RegrasCompromisso.PerfilContabilidadeASE(ctx.Perfis, ctx.UtilizadorInovar)) return SemPermissao;
        // The result of Verificar is returned as is, so a null from it means the caller may
        // proceed.
        return PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Criar, SemPermissao, true);
    }

    // Os compromissos com RDF ainda sem pagamento na folha.
    public ResultadoOperacao<PaginaPorPagar> PorPagar(ContextoOperacao ctx, string fornecedor, string texto, int pagina)
    {
        var erroA = Acesso(ctx);
        if (erroA != null) return ResultadoOperacao<PaginaPorPagar>.Falha(new [] { erroA });

        try
        {
            var catalogo = new CatalogoPagamentos(ctx);
            // Zero means no supplier filter for PaginaPorPagar; only a successfully resolved
            // supplier replaces it.
            var id = 0;
            if (!string.IsNullOrWhiteSpace(fornecedor))
            {
                string erro;
                // Resolution only considers suppliers that have authorized RDF still to pay, so an
                // unknown or fully paid supplier fails here with its own message.
                var f = ResolverFornecedor(ctx, catalogo, fornecedor, out erro);
                if (f == null) return ResultadoOperacao<PaginaPorPagar>.Falha(new [] { erro });
                id = f.IdFornecedor;
            }
            // The page is returned with no warnings.
            return ResultadoOperacao<PaginaPorPagar>.Ok(catalogo.PaginaPorPagar(id, texto, pagina), null);
        }
        catch (Exception ex)
        {
            // The full exception is only traced; the caller receives the generic ErroLer.
            Trace.TraceError("Acessibilidade: lista de compromissos por pagar: " + ex);
            return ResultadoOperacao<PaginaPorPagar>.Falha(new [] { ErroLer });
        }
    }

    // Valida sem gravar.
    public ResultadoOperacao<PreviaPagamento> Validar(ContextoOperacao ctx, PedidoPagamento pedido)
    {
        var erroA = Acesso(ctx);
        if (erroA != null) return ResultadoOperacao<PreviaPagamento>.Falha(new [] { erroA });
        if (pedido == null) return ResultadoOperacao<PreviaPagamento>.Falha(new [] { PedidoVazio });

        try
        {
            Preparado preparado;
            // Validar discards the Preparado; only the preview and its warnings matter when
            // nothing is written.
            return Preparar(ctx, pedido, out preparado);
        }
        catch (Exception ex)
        {
            Trace.TraceError("Acessibilidade: validação do pagamento na folha de cofre: " + ex);
            return ResultadoOperacao<PreviaPagamento>.Falha(new [] { ErroValidar });
        }
    }

    // O passo "Gravar": valida, prepara os lançamentos e grava tudo dentro do bloqueio.
    public ResultadoOperacao<PagamentoGravado> Gravar(ContextoOperacao ctx, PedidoPagamento pedido)
    {
        var erroA = Acesso(ctx);
        if (erroA != null) return ResultadoOperacao<PagamentoGravado>.Falha(new [] { erroA });
        if (pedido == null) return ResultadoOperacao<PagamentoGravado>.Falha(new [] { PedidoVazio });

        // The completeness check runs before the lock is taken, so incomplete requests are refused
        // without waiting on other writes.
        var incompleto = RegrasPagamento.PedidoGravacaoIncompleto(pedido);
        if (incompleto != null) return ResultadoOperacao<PagamentoGravado>.Falha(new [] { incompleto });

        // Valida, prepara e grava dentro do bloqueio, para dois pagamentos não se intercalarem.
        lock (Gravacao)
        {
            Preparado preparado;
            ResultadoOperacao<PreviaPagamento> resultadoPrepara;
            try
            {
                // Preparation is repeated inside the lock, so it sees the database as left by any
                // payment that finished while this one waited.
                resultadoPrepara = Preparar(ctx, pedido, out preparado);
                if (!resultadoPrepara.Sucesso) return ResultadoOperacao<PagamentoGravado>.Falha(resultadoPrepara.Erros.ToArray());

                // Recusa os RDF que entretanto ficaram pagos na folha de cofre.
                var catalogo = new CatalogoPagamentos(ctx);
                // A commitment can be paid on the cash sheet after its preview; each one is
                // checked again and a message is produced per RDF already paid.
                var jaPagos = resultadoPrepara.Dados.Compromissos
                    .Where(c => catalogo.PagoNaFolhaCofre(c.IdCompromisso))
                    .Select(c => string.Format("O RDF {0} já foi pago.", c.NumeroRDF))
                    .ToArray();
                if (jaPagos.Length > 0) return ResultadoOperacao<PagamentoGravado>.Falha(jaPagos);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Acessibilidade: revalidação do pagamento na folha de cofre antes de gravar: " + ex);
                // At this point no write has started, so this message is accurate; the same exact
                // text is also what GravarPreparado treats as "nothing written".
                return ResultadoOperacao<PagamentoGravado>.Falha(new [] { "Não foi possível gravar o pagamento; não ficou nada gravado." });
            }
            // GravarPreparado runs outside the try but still inside the lock, so its own
            // exceptions are not turned into this method's messages.
            return GravarPreparado(ctx, resultadoPrepara.Dados, preparado, resultadoPrepara.Avisos);
        }
    }

    // Guarda-se o resultado dos sucessos e das gravações que ficaram a meio (Falhou preenchido);
    // as recusas podem ser repetidas.
    public static bool GuardarNaIdempotencia(ResultadoOperacao<PagamentoGravado> r)
        => r != null && (r.Sucesso || r.Dados != null && r.Dados.Falhou != null);

    /// <summary>
    /// Validates the request alone, with no database access, and returns at the first failing
    /// stage. The stages run in order: something to identify, at most 10 distinct items, form
    /// present and known, form rules, text lengths, then date. forma and data stay null when a
    /// stage before theirs fails. data also stays null when no date was given, which leaves the
    /// default date to Preparar.
    /// </summary>
    public static List<string> ValidarPedido(PedidoPagamento pedido, int anoCivil,
        out FormaPagamentoVoz forma, out DateTime? data)
    {
        forma = null;
        data = null;
        var erros = new List<string>();

        // Null entries and entries with no positive id, RDF number or commitment number are
        // dropped before counting.
        var compromissos = (pedido.Compromissos ?? new List<PedidoCompromissoPagamento>())
            .Where(TemAlgo).ToList();
        var nome = (pedido.Fornecedor ?? "").Trim();
        // A request with neither usable items nor a supplier name cannot identify any payment.
        if (compromissos.Count == 0 && nome == "")
        {
            erros.Add(DigaQual);
            return erros;
        }

        var rdfsDistintos = AutorizacaoAcessService.Distintos(compromissos);
        // The limit uses the count from Distintos, not the raw list length.
        if (rdfsDistintos > RegrasPagamento.MaximoPorLote)
        {
            erros.Add(string.Format(RegrasPagamento.MuitosCompromissos, rdfsDistintos));
            return erros;
        }
        if (string.IsNullOrWhiteSpace(pedido.Forma)) { erros.Add("Não indicou a Forma de Pagamento"); return erros; }
        forma = RegrasPagamento.Forma(pedido.Forma);
        if (forma == null) { erros.Add(FormaDesconhecida); return erros; }

        // With only a supplier given, the batch size is unknown here, so 1 is passed; Preparar
        // calls ValidarForma again with the real batch size.
        erros.AddRange(RegrasPagamento.ValidarForma(forma, pedido.NumeroCheque, compromissos.Count > 0 ? rdfsDistintos : 1));
        if (erros.Count > 0) return erros;

        // Type 8 is the cheque form, as ChaveDaForma maps it; limits apply to the trimmed text.
        if (forma.IdTipoMovimento == 8 && (pedido.NumeroCheque ?? "").Trim().Length > MaximoNumero)
            erros.Add(NumeroChequeLongo);
        // Type 9 is the transfer form, which has both a movement number and a description to
        // bound.
        if (forma.IdTipoMovimento == 9)
        {
            if ((pedido.NumeroMovimento ?? "").Trim().Length > MaximoNumero) erros.Add(NumeroMovimentoLongo);
            if ((pedido.Descricao ?? "").Trim().Length > MaximoDescricao) erros.Add(DescricaoLonga);
        }
        if (erros.Count > 0) return erros;

        if (!string.IsNullOrWhiteSpace(pedido.Data))
        {
            DateTime valor;
            // Only the exact yyyy-MM-dd layout is accepted; for example "2023-03-15" parses, while
            // "15-03-2023" yields DataInvalida.
            if (!DateTime.TryParseExact(pedido.Data.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out valor))
            { erros.Add(DataInvalida); return erros; }
            // The date must fall in the civil year derived from the session year; for example,
            // with anoCivil 2023 the date 2024-01-02 is refused.
            if (valor.Year != anoCivil) { erros.Add("Data inválida (fora do ano económico)"); return erros; }
            data = valor.Date;
        }
        return erros;
    }

    // Num fim de semana ou feriado, junta aos erros o dia útil anterior, desde que não seja antes de
    // `minimo`.
    public static List<string> ErrosData(DateTime data, int anoCivil, Func<DateTime, bool> feriado,
        ICollection<int> mesesBloqueados)
    {
        // Same checks with no floor, so any previous working day found is suggested.
        return ErrosData(data, anoCivil, feriado, mesesBloqueados, null);
    }

    public static List<string> ErrosData(DateTime data, int anoCivil, Func<DateTime, bool> feriado,
        ICollection<int> mesesBloqueados, DateTime? minimo)
    {
        // Base date rules from RegrasPagamento; this method only adds a suggestion on top of them.
        var erros = RegrasPagamento.ValidarData(data, anoCivil, feriado, mesesBloqueados);
        // A suggestion is added only for the weekend and holiday failures, matched by their exact
        // message text; other failures, such as a blocked month, get none.
        if (erros.Contains("Data inválida (não é possivel efetuar registos contabilísticos ao Sábados ou Domingos)")
            || erros.Contains("Data inválida (Feriado)"))
        {
            var util = RegrasPagamento.DiaUtilAnterior(data, anoCivil, feriado, mesesBloqueados);
            // The suggestion is dropped when it falls before minimo; for example, with minimo
            // 2023-03-18 and a previous working day of 2023-03-17, only the base error is
            // returned. When shown, the date is formatted as dd-MM-yyyy.
            if (util.HasValue && (!minimo.HasValue || util.Value.Date >= minimo.Value.Date))
                erros.Add(string.Format(DiaUtil, util.Value.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture)));
        }
        return erros;
    }

    // A mais tardia entre as datas de autorização e de RDF do lote.
    public static DateTime? DataMinima(IEnumerable<EstadoPagamentoVoz> lote)
    {
        // Null means no floor, which is the result for a null or empty batch or one with no dates.
        DateTime? minimo = null;
        foreach (var e in lote ?? Enumerable.Empty<EstadoPagamentoVoz>())
        {
            // Time parts are dropped. Example: authorization dates 2023-02-01 and 2023-03-05 plus
            // an RDF date of 2023-02-10 give 2023-03-05.
            if (e.DataAutorizacao.HasValue && (!minimo.HasValue || e.DataAutorizacao.Value.Date > minimo.Value)) minimo = e.DataAutorizacao.Value.Date;
            if (e.DataRDF.HasValue && (!minimo.HasValue || e.DataRDF.Value.Date > minimo.Value)) minimo = e.DataRDF.Value.Date;
        }
        return minimo;
    }

    /// <summary>
    /// Any positive id among the three makes the commitment one that must be paid on screen.
    /// </summary>
    public static bool ClienteAlunoOuPessoal(int idCliente, int idAluno, int idPessoal)
    {
        return idCliente > 0 || idAluno > 0 || idPessoal > 0;
    }

    public static string AvisoForaDoLote(IEnumerable<int> rdfs)
    {
        // Duplicates are removed and the list sorted; for example [12, 5, 12] gives "Ficam de fora
        // os RDF 5 e 12; trate-os no ecrã."
        var lista = (rdfs ?? Enumerable.Empty<int>()).Distinct().OrderBy(n => n).ToList();
        if (lista.Count == 0) return null;
        if (lista.Count == 1) return "Fica de fora o RDF " + lista[0].ToString(CultureInfo.InvariantCulture) + "; trate-o no ecrã.";
        return "Ficam de fora os RDF " + ListaFalada(lista) + "; trate-os no ecrã.";
    }

    public static string MensagemFalha(string falhou, IEnumerable<int> rdfsPagos)
    {
        // With no confirmed paid RDF the failure message is returned unchanged.
        var lista = (rdfsPagos ?? Enumerable.Empty<int>()).Distinct().OrderBy(n => n).ToList();
        if (lista.Count == 0) return falhou;
        if (lista.Count == 1) return falhou + " Ficou pago o RDF " + lista[0].ToString(CultureInfo.InvariantCulture) + ".";
        return falhou + " Ficaram pagos os RDF " + ListaFalada(lista) + ".";
    }

    /// <summary>
    /// Callers pass at least one number. Example: [3, 5, 9] becomes "3, 5 e 9".
    /// </summary>
    private static string ListaFalada(List<int> l)
    {
        var s = l.Select(n => n.ToString(CultureInfo.InvariantCulture)).ToList();
        if (s.Count == 1) return s[0];
        return string.Join(", ", s.Take(s.Count - 1)) + " e " + s[s.Count - 1];
    }

    public static List<string> AvisosCertidoes(string fornecedor, bool financasValida, bool ssValida)
    {
        // A blank supplier name falls back to the generic wording "do fornecedor".
        var nome = string.IsNullOrWhiteSpace(fornecedor) ? null : fornecedor.Trim();
        var de = nome == null ? "do fornecedor" : "de " + nome;
        var avisos = new List<string>();
        if (!financasValida) avisos.Add("A certidão das Finanças " + de + " está fora de prazo.");
        if (!ssValida) avisos.Add("A certidão da Segurança Social " + de + " está fora de prazo.");
        return avisos;
    }

    public static string AvisoFolhasPosteriores(int folhas)
    {
        // Zero or negative counts produce no warning.
        if (folhas <= 0) return null;
        if (folhas == 1) return "Há 1 documento da folha de cofre com data posterior; vai ser renumerado.";
        return "Há " + folhas.ToString(CultureInfo.InvariantCulture) + " documentos da folha de cofre com data posterior; vão ser renumerados.";
    }

    // A chave da forma tal como aparece na prévia (PreviaPagamento.Forma).
    public static string ChaveDaForma(FormaPagamentoVoz f)
    {
        // A null form or an unknown type gives an empty key; GravarPreparado compares this key
        // with "cheque" to choose which number to write.
        if (f == null) return "";
        switch (f.IdTipoMovimento)
        {
            case 8: return "cheque";
            case 9: return "transferencia";
            case 10: return "numerario";
            default: return "";
        }
    }

    // O nº do cheque ou do movimento dito no pedido.
    public static string NumeroDaForma(FormaPagamentoVoz f, PedidoPagamento p)
    {
        if (f == null) return "";
        // For numerário (type 10) there is no number, so an empty string is returned.
        if (f.IdTipoMovimento == 8) return (p.NumeroCheque ?? "").Trim();
        if (f.IdTipoMovimento == 9) return (p.NumeroMovimento ?? "").Trim();
        return "";
    }

    public static bool FornecedoresDiferentes(List<EstadoPagamentoVoz> lote)
    {
        // Different supplier ids settle it; equal ids fall through to the name check.
        if (lote.Select(e => e.IdFornecedor).Distinct().Count() > 1) return true;
        // Sem fornecedor, compara-se pelo nome.
        if (lote.Count > 0 && lote[0].IdFornecedor == 0)
            return lote.Select(e => (e.Fornecedor ?? "").Trim()).Distinct().Count() > 1;
        // Commitments sharing a nonzero supplier id count as the same supplier regardless of name.
        return false;
    }

    // ---------------------------------------------------------------- interno

    private class Preparado
    {
        /// <summary>
        /// The commitments as reread by ParaPagar just before building postings, not the first
        /// read.
        /// </summary>
        public List<ContabilidadeDAL.DALDTOs.DTOEncargo> Dtos { get; set; }
        public FormaPagamentoVoz Forma { get; set; }
        public DateTime Data { get; set; }
        /// <summary>
        /// The full posting list as created, which can be larger than the visible list shown in the
        /// preview.
        /// </summary>
        public List<ContabilidadeDAL.DALDTOs.DTOLancamentoContaPOC> Lancamentos { get; set; }
    }

    // Lê os compromissos pedidos (ou os por pagar do fornecedor), valida o lote, a data e os
    // lançamentos e monta a prévia.
    private ResultadoOperacao<PreviaPagamento> Preparar(ContextoOperacao ctx, PedidoPagamento pedido,
        out Preparado preparado)
    {
        // Stays null on every failure path and is only filled once the preview is complete.
        preparado = null;
        // The civil year drives date validation and the incomplete-payment check.
        var anoCivil = UtilService.GetAnoCivilCorreto(ctx.Ano);
        FormaPagamentoVoz forma;
        DateTime? dataPedida;
        var erros = ValidarPedido(pedido, anoCivil, out forma, out dataPedida);
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());

        // Same filter as in ValidarPedido, recomputed because ValidarPedido keeps its list to
        // itself.
        var compromissos = (pedido.Compromissos ?? new List<PedidoCompromissoPagamento>())
            .Where(TemAlgo).ToList();
        var nome = (pedido.Fornecedor ?? "").Trim();

        var catalogo = new CatalogoPagamentos(ctx);
        // Um pagamento que ficou a meio tem de ser resolvido no ecrã antes de se pagar por voz.
        if (catalogo.TemPagamentoIncompleto(anoCivil)) return ResultadoOperacao<PreviaPagamento>.Falha(new [] { PagamentoIncompleto });

        // dtos collects the commitments to pay; rdfsForaDoLote is filled only on the supplier
        // path.
        var dtos = new List<DALDTOs.DTOEncargo>();
        var rdfsForaDoLote = new List<int>();
        if (compromissos.Count > 0)
        {
            foreach (var c in compromissos)
            {
                // Ler appends its messages to the shared list instead of stopping, so every bad
                // item is reported together; a spoken supplier name, when present, narrows lookups
                // by number.
                var dto = Ler(ctx, catalogo, c, nome == "" ? null : nome, erros);
                if (dto != null) dtos.Add(dto);
            }
        }
        else
        {
            string erroFornecedor;
            var fornecedor = ResolverFornecedor(ctx, catalogo, nome, out erroFornecedor);
            if (fornecedor == null) return ResultadoOperacao<PreviaPagamento>.Falha(new [] { erroFornecedor });

            // PorPagar also fills rdfsForaDoLote, which is reported alongside SemPendentes when
            // nothing is pending, or as a warning otherwise.
            var pendentes = catalogo.PorPagar(fornecedor.IdFornecedor, "", rdfsForaDoLote);
            if (pendentes.Count == 0)
            {
                var mensagens = new List<string> { string.Format(SemPendentes, fornecedor.Nome) };
                var aviso = AvisoForaDoLote(rdfsForaDoLote);
                if (aviso != null) mensagens.Add(aviso);
                return ResultadoOperacao<PreviaPagamento>.Falha(mensagens.ToArray());
            }
            // The limit of 10 is applied here because ValidarPedido could not count the batch when
            // only a supplier was given.
            if (pendentes.Count > RegrasPagamento.MaximoPorLote) return ResultadoOperacao<PreviaPagamento>.Falha(new [] { string.Format(RegrasPagamento.MuitosCompromissos, pendentes.Count) });
            var encargos = new EncargosService();
            foreach (var e in pendentes)
            {
                var dto = encargos.GetEncargo(e.IdCompromisso);
                if (dto != null) dtos.Add(dto);
            }
        }
        // Distinct removes repeated messages, since several items can produce the same text.
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.Distinct().ToArray());

        // Cada compromisso entra uma só vez.
        dtos = dtos.GroupBy(e => e.PK_Encargo).Select(g => g.First()).ToList();

        // Pagamentos a clientes, alunos ou pessoal ficam para o ecrã.
        if (dtos.Any(e => ClienteAlunoOuPessoal(e.Fk_Cliente, e.FK_AlunoFornecedor, e.FK_PessoalFornecedor)))
            return ResultadoOperacao<PreviaPagamento>.Falha(new [] { SoNoEcra });

        // Every later check runs on these per-commitment states rather than on the raw records.
        var lote = dtos.Select(e => catalogo.Estado(e)).ToList();

        foreach (var estado in lote)
        {
            // Each commitment's refusal is collected so all of them are reported at once.
            var recusa = RecusaNoLote(estado);
            if (recusa != null) erros.Add(recusa);
        }
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());
        erros.AddRange(RegrasPagamento.ValidarLote(lote));
        // The supplier comparison runs only when the batch rules found nothing, so at most one
        // kind of message is returned.
        if (erros.Count == 0 && FornecedoresDiferentes(lote)) erros.Add("Os RDF são de fornecedores diferentes; pague um fornecedor de cada vez.");
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());

        // Form rules are checked again with the real batch size, replacing the 1 used for a
        // supplier-only request.
        erros.AddRange(RegrasPagamento.ValidarForma(forma, pedido.NumeroCheque, lote.Count));
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());

        // All commitments share one supplier at this point, so the first one stands for the batch.
        var idFornecedor = lote[0].IdFornecedor;
        var nomeFornecedor = dtos[0].Nome_Fornecedor ?? "";
        // Os compromissos a pagar, relidos; o total com IVA tem de ser o da prévia.
        var doLote = catalogo.ParaPagar(lote.Select(x => x.IdCompromisso), idFornecedor, nomeFornecedor);
        foreach (var estado in lote)
        {
            var doEstado = doLote.FirstOrDefault(x => x.PK_Encargo == estado.IdCompromisso);
            // Totals are compared after rounding to 2 decimals; for example, 100.004 and 100.00
            // match, while 100.01 and 100.00 do not. A commitment missing from the reread also
            // fails.
            if (doEstado == null || UtilService.Arredonda(doEstado.Valor_TotalComIva, 2)
                != UtilService.Arredonda(estado.TotalComIva, 2))
                erros.Add(string.Format("O RDF {0} foi alterado entretanto; prepare de novo.", estado.NumeroRDF));
        }
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());

        // Without a date in the request, the default comes from DataPorDefeito using the injected
        // clock.
        var data = dataPedida ?? RegrasPagamento.DataPorDefeito(_hoje().Date, anoCivil);
        var bloqueado = new CatalogoCompromissos(ctx).MesesBloqueados(data.Year);
        // The floor from DataMinima keeps a suggested working day from falling before the latest
        // authorization or RDF date in the batch.
        erros.AddRange(ErrosData(data, anoCivil, catalogo.Feriado, bloqueado, DataMinima(lote)));
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());

        erros.AddRange(RegrasPagamento.ValidarDatasCompromissos(lote, data));
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());

        // The RDF number is checked once more so that a renumbered RDF is not paid under its old
        // number.
        foreach (var estado in lote.Where(x => !catalogo.MantemNumeroRDF(x.IdCompromisso, x.NumeroRDF)))
            erros.Add(string.Format("O RDF {0} foi alterado entretanto; prepare de novo.", estado.NumeroRDF));
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());

        var numero = catalogo.ProximoNumeroDocumento(data);
        // When a document number came from an earlier preview and the next number is now
        // different, the request is refused with the new number so it can be confirmed again; a
        // missing or zero number skips this check.
        if (pedido.NumeroDocumento.HasValue && pedido.NumeroDocumento.Value > 0
            && pedido.NumeroDocumento.Value != numero)
            return ResultadoOperacao<PreviaPagamento>.Falha(new [] { string.Format(NumeroMudou, numero) });

        var numeroForma = NumeroDaForma(forma, pedido);
        List<DALDTOs.DTOLancamentoContaPOC> lancamentos;
        try
        {
            // Postings are built from the reread commitments, so they match the totals just
            // compared.
            lancamentos = new GravacaoPagamento(ctx).CriarLancamentos(doLote, forma,
                numeroForma, data);
        }
        catch (Exception exLanc)
        {
            Trace.TraceError("Acessibilidade: lançamentos do pagamento dos RDF " + string.Join(", ", lote.Select(x => x.NumeroRDF)) + ": " + exLanc);
            return ResultadoOperacao<PreviaPagamento>.Falha(new [] { ErroLancamentos });
        }
        // Only the visible postings are validated, checked for accounts and shown in the preview.
        var visiveis = GravacaoPagamento.Vista(lancamentos, doLote);
        erros.AddRange(RegrasPagamento.ValidarLancamentos(visiveis));
        if (erros.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(erros.ToArray());

        var invalidas = catalogo.ContasInvalidas(
            visiveis.Select(x => x.Conta).Where(c => c != "").Distinct(), data.Year);
        if (invalidas.Count > 0) return ResultadoOperacao<PreviaPagamento>.Falha(new [] { string.Format(ContasInvalidas, string.Join(", ", invalidas)) });

        var avisos = new List<string>();
        // Certificate warnings need a registered supplier id; a supplier known only by name gets
        // none.
        if (idFornecedor > 0)
        {
            var fornecedores = new FornecedorService();
            avisos.AddRange(AvisosCertidoes(lote[0].Fornecedor,
                fornecedores.CheckCertidaoFinancasValida(idFornecedor), fornecedores.CheckCertidaoSSValida(idFornecedor)));
        }
        // Later cash-sheet documents are only a warning, since they get renumbered rather than
        // blocking the payment.
        var posteriores = catalogo.FolhasPosteriores(data);
        var avisoPosteriores = AvisoFolhasPosteriores(posteriores);
        if (avisoPosteriores != null) avisos.Add(avisoPosteriores);
        var foraDoLote = AvisoForaDoLote(rdfsForaDoLote);
        if (foraDoLote != null) avisos.Add(foraDoLote);

        // Forma holds the key from ChaveDaForma. The cheque number is kept even when empty, while
        // the movement number and description are set only for a non-empty transfer value.
        var previa = new PreviaPagamento
        {
            Data = RegrasRN.DataVoz(data), Forma = ChaveDaForma(forma),
            NumeroCheque = forma.IdTipoMovimento == 8 ? numeroForma : null,
            NumeroMovimento = forma.IdTipoMovimento == 9 && numeroForma != "" ? numeroForma : null,
            Descricao = forma.IdTipoMovimento == 9 && !string.IsNullOrWhiteSpace(pedido.Descricao) ? pedido.Descricao.Trim() : null,
            NumeroDocumento = numero, IdFornecedor = idFornecedor, Fornecedor = lote[0].Fornecedor,
            Compromissos = lote.Select(CatalogoPagamentos.ParaItemPagamento).ToList(),
            Total = GravacaoPagamento.Parametros(forma, numeroForma, pedido.Descricao, doLote).Total,
            ContaTesouraria = GravacaoPagamento.ContaTesouraria(lancamentos),
            Lancamentos = visiveis, FolhasPosteriores = posteriores
        };
        // Preparado carries the full postings and reread commitments that GravarPreparado writes.
        preparado = new Preparado { Dtos = doLote, Forma = forma, Data = data, Lancamentos = lancamentos };
        return ResultadoOperacao<PreviaPagamento>.Ok(previa, avisos);
    }

    private static bool TemAlgo(PedidoCompromissoPagamento c)
    {
        // A single positive identifier is enough to keep an item.
        return c != null && (Positivo(c.IdCompromisso) || Positivo(c.NumeroRDF) || Positivo(c.NumeroCompromisso));
    }

    private static bool Positivo(int? n)
    {
        return n.HasValue && n.Value > 0;
    }

    // O compromisso é lido na escola e no ano da sessão e confere-se com a prévia.
    private static DALDTOs.DTOEncargo Ler(ContextoOperacao ctx, CatalogoPagamentos catalogo,
        PedidoCompromissoPagamento c, string fornecedor, List<string> erros)
    {
        // Identifiers are tried in a fixed precedence: internal id first, then RDF number, then
        // commitment number.
        if (Positivo(c.IdCompromisso))
        {
            var id = c.IdCompromisso.Value;
            var e = new DALContab.M_Encargo(id);
            // The commitment must exist and belong to the session's school and economic year.
            if (e.IsNew || e.FK_Escola != ctx.IdEscola || e.AnoEconomico != ctx.Ano)
            {
                erros.Add("O compromisso mudou desde a validação; valide de novo.");
                return null;
            }
            var dto = new EncargosService().GetEncargo(id);
            // An annulled commitment, or one whose RDF number no longer matches the number given,
            // is treated as changed.
            if (dto == null || CatalogoRDF.AnuladoNaBase(dto) || Positivo(c.NumeroRDF) && dto.Numero_RDF != c.NumeroRDF.Value)
            {
                erros.Add("O compromisso mudou desde a validação; valide de novo.");
                return null;
            }
            // ConfereComPrevia compares the commitment number and the total with VAT against what
            // the item carries.
            if (!RegrasAutorizacao.ConfereComPrevia(dto.Numero_Compromisso, dto.Valor_TotalComIva, c))
            {
                erros.Add(string.Format("O RDF {0} foi alterado entretanto; prepare de novo.", dto.Numero_RDF));
                return null;
            }
            return dto;
        }
        if (Positivo(c.NumeroRDF)) return catalogo.PorRDF(c.NumeroRDF.Value, erros, fornecedor);
        // NumeroCompromisso has a value here because TemAlgo kept only items with some positive
        // identifier, and the first two were not positive.
        return catalogo.PorCompromissoComRDF(c.NumeroCompromisso.Value, erros, fornecedor);
    }

    // As recusas do RDF, ditas na voz.
    public static string RecusaNoLote(EstadoPagamentoVoz e)
    {
        // Two base messages are reworded for voice with the commitment or RDF number; any other
        // refusal is passed through unchanged.
        var recusa = RegrasPagamento.Recusa(e);
        if (recusa == null) return null;
        if (recusa == "Ainda não existe Nº de RDF, não é possivel Autorizar") return string.Format(SemRDF, e.NumeroCompromisso);
        if (recusa == "Este compromisso é de transição. Não é possivel fazer autorização de pagamento") return string.Format(Transicao, e.NumeroRDF);
        return recusa;
    }

    // Resolve o fornecedor entre os que têm RDF autorizados por pagar.
    private static FornecedorRN ResolverFornecedor(ContextoOperacao ctx, CatalogoPagamentos catalogo,
        string texto, out string erro)
    {
        // The candidate set is every supplier with pending authorized RDF, built through a
        // delegate from an unfiltered PorPagar call.
        return ResolucaoFornecedor.Resolver(ctx, texto,
            () => new HashSet<int>(catalogo.PorPagar(0, "").Select(x => x.IdFornecedor)),
            "RDF autorizados por pagar", out erro);
    }

    // Grava o pagamento preparado e confirma, pela base, o nº do documento e os RDF que ficaram pagos.
    private static ResultadoOperacao<PagamentoGravado> GravarPreparado(ContextoOperacao ctx, PreviaPagamento previa,
        Preparado p, List<string> avisos)
    {
        int idFolha;
        // The preview's form key picks the number; for numerário this reads NumeroMovimento, which
        // the preview left null.
        var numero = previa.Forma == "cheque" ? previa.NumeroCheque : previa.NumeroMovimento;
        // Gravar returns null on success or a failure message, and gives the id of the cash sheet
        // through idFolha.
        var falhou = new GravacaoPagamento(ctx).Gravar(p.Dtos, p.Forma, numero, previa.Descricao, p.Data,
            p.Lancamentos, out idFolha);

        // Only this exact message means nothing was written; any other message still goes on to
        // the reread to report what was paid.
        if (falhou == "Não foi possível gravar o pagamento; não ficou nada gravado.")
            return ResultadoOperacao<PagamentoGravado>.Falha(new [] { falhou });

        var resultado = new PagamentoGravado
        {
            NumeroDocumento = previa.NumeroDocumento, Data = previa.Data,
            Forma = previa.Forma, Total = previa.Total
        };
        var catalogo = new CatalogoPagamentos(ctx);
        // O nº do documento é o que ficou na base depois da gravação.
        try
        {
            // Renumbering can change the document number after the preview. A positive value from
            // the database replaces it, and a read failure only keeps the preview number.
            var real = catalogo.NumeroDocumentoDaFolha(idFolha);
            if (real > 0) resultado.NumeroDocumento = real;
        }
        catch (Exception exDoc)
        {
            Trace.TraceError("Acessibilidade: releitura do nº do documento da folha de cofre " + idFolha + ": " + exDoc);
        }
        // Os compromissos que ficaram ligados a uma folha de cofre.
        foreach (var c in previa.Compromissos)
        {
            try
            {
                // A commitment counts as paid when it exists and has a nonzero FK_FolhaCofre; a
                // read failure leaves it unconfirmed without stopping the loop.
                var enc = new DALContab.M_Encargo(c.IdCompromisso);
                if (!enc.IsNew && enc.FK_FolhaCofre != 0)
                    resultado.Compromissos.Add(new CompromissoAutorizacaoVoz { NumeroRDF = c.NumeroRDF, NumeroCompromisso = c.NumeroCompromisso });
            }
            catch (Exception exEnc)
            {
                Trace.TraceError("Acessibilidade: releitura do compromisso " + c.IdCompromisso + " depois do pagamento na folha " + idFolha + ": " + exEnc);
            }
        }
        // a folha gravou mas os pagos não todos confirmados: dizê-lo, em vez de dar o pagamento como
        // completo
        if (falhou == null && resultado.Compromissos.Count < previa.Compromissos.Count)
            falhou = NaoConfirmado;
        if (falhou == null) return ResultadoOperacao<PagamentoGravado>.Ok(resultado, avisos);

        // The message is extended with the confirmed RDF; for example, NaoConfirmado with RDF 7
        // and 4 confirmed ends in " Ficaram pagos os RDF 4 e 7."
        falhou = MensagemFalha(falhou, resultado.Compromissos.Select(c => c.NumeroRDF));
        resultado.Falhou = falhou;
        // The failure still carries Dados with Falhou set, which is what GuardarNaIdempotencia
        // keys on to store it.
        return new ResultadoOperacao<PagamentoGravado>
        {
            Sucesso = false, Dados = resultado, Erros = new List<string> { falhou }, Avisos = avisos
        };
    }

    // As gravações do pagamento na folha de cofre partilham este bloqueio.
    private static readonly object Gravacao = new object();
}
}
