/*
 * Reads, for one school and budget year taken from the operation context, spending commitments,
 * their state, budget availability, chart accounts and standard entry templates, and writes
 * nothing back. A spoken commitment number is resolved by DoNumero, which queries the primary keys
 * through SubSonic and loads each record through EncargosService. EscolherDoNumero then narrows
 * those records to one, or puts the reason for refusing into the caller's error list. The instance
 * caches the last number's records, each economic classification looked up and the school data, so
 * data read earlier in its life is reused rather than read again. Faltas combines the
 * classification cache, the budget service lines and the pure FaltaOrcamento arithmetic, while
 * LinhasComIgnoradas converts a template and reports the accounts the conversion dropped.
 */
#pragma warning disable CS8600, CS8601, CS8602, CS8603, CS8604, CS8618, CS8619, CS8625
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.Services;
using SubSonic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Navegação e leitura do catálogo do RDF na voz: compromissos do ano, lançamentos‑tipo,
    /// rubricas orçamentais com montantes e contas POC.
    /// Só consulta e lê — nada grava. O estado da conversa (o compromisso lido, as classificações)
    /// fica guardado nesta instância.
    /// </summary>
    public class CatalogoRDF
    {
        /// <summary>
        /// Page size used by LancamentosTipo: page p covers items (p-1)*5 to (p-1)*5+4, so with 12
        /// templates page 3 holds only two.
        /// </summary>
        public const int TamanhoPagina = 5;

        /// <summary>
        /// Supplies the school id, the year, the ASE flag and the log IP used by the queries below;
        /// it is stored as given.
        /// </summary>
        private readonly ContextoOperacao _ctx;
        /// <summary>
        /// School data, loaded on the first call to DadosEscola and reused afterwards.
        /// </summary>
        private DTODadosEscola? _escola;

        // O número do compromisso lido e os registos que lhe correspondem: lêem‑se uma vez.
        private int _numeroLido;
        /// <summary>
        /// Holds one number's records at a time: asking for a different number replaces them, and
        /// _numeroLido says which number they belong to.
        /// </summary>
        private List<DTOEncargo> _doNumero;

        // A classificação de cada rubrica, lida uma vez.
        private readonly Dictionary<int, DTOClassificacaoEconomica> _classificacoes = new Dictionary<int, DTOClassificacaoEconomica>();

        public CatalogoRDF(ContextoOperacao ctx)
        {
            _ctx = ctx;
        }

        // ——— Compromissos ———

        /// <summary>
        /// O compromisso do ano, escolhido entre os seus registos. Um número pode ter vários: os
        /// reforços (que só repetem o nº) e os lançamentos simplificados. Por isso a identificação
        /// falada reduz ao que é possível dizer: o que a chamada nomeou pelo fornecedor, ou o
        /// que já despacha sozinho: o único, ou um só por despachar sem RDF. Se ficarem vários
        /// ou nenhum, recusa com o motivo.
        /// </summary>
        public DTOEncargo Compromisso(int numero, List<string> erros, string? fornecedor = null)
        {
            // Zero or a negative number is treated as no number spoken, and is refused before any
            // database access.
            if (numero <= 0)
            {
                erros.Add("Diga o número do compromisso.");
                return null;
            }

            // Records come from the per-instance cache, so repeated questions about the same
            // number cost one query.
            var todos = DoNumero(numero);
            if (todos.Count == 0)
            {
                erros.Add($"Não existe o compromisso nº {numero} neste ano.");
                return null;
            }
            return EscolherDoNumero(todos, numero, erros, fornecedor);
        }

        /// <summary>
        /// A escolha entre os registos de um nº — sem base de dados, por isso testável. Agrupa os
        /// registos pela chave do simplificado (ou por cada registo), filtra pelo fornecedor
        /// nomeado e escolhe o único grupo sem RDF, ou o único grupo. Se ficarem vários ou nenhum,
        /// recusa — com a pergunta pelo fornecedor quando há fornecedores diferentes.
        /// </summary>
        public static DTOEncargo EscolherDoNumero(List<DTOEncargo> todos, int numero, List<string> erros, string? fornecedor = null)
        {
            // Only records with no ASE link, not extra-budget and not voided at base take part.
            // Records sharing a simplified key form one group, and a record without a key forms
            // its own group keyed by its primary key, so two unkeyed records never merge. Each
            // group is sorted by primary key, so its first element is its lowest key.
            var grupos = todos
                .Where(e => e.FKEncargoSASE == 0 && !e._ExtraOrcamental && !AnuladoNaBase(e))
                .GroupBy(e => string.IsNullOrWhiteSpace(e._KeyEncargoSimplificado) ? "PK" + e.PK_Encargo : "S" + e._KeyEncargoSimplificado.Trim())
                .Select(g => g.OrderBy(e => e.PK_Encargo).ToList())
                .ToList();
            // When every record is filtered out, none is chosen: the request is refused.
            if (grupos.Count == 0)
            {
                erros.Add($"O compromisso nº {numero} está anulado, ligado à ASE ou é extra-orçamental.");
                return null;
            }

            if (!string.IsNullOrWhiteSpace(fornecedor))
            {
                // The supplier is matched as a substring after both texts go through
                // AnaliticaRDF.Normalizar, so part of the name is enough; a group is judged only
                // by the supplier of its first record.
                var dito = AnaliticaRDF.Normalizar(fornecedor);
                var deste = grupos.Where(g => AnaliticaRDF.Normalizar(g[0].Nome_Fornecedor).Contains(dito)).ToList();
                if (deste.Count == 0)
                {
                    erros.Add($"Não há nenhum compromisso nº {numero} de {fornecedor.Trim()}.");
                    return null;
                }
                grupos = deste;
            }

            // A group counts as pending when any of its records still has RDF number zero.
            // Example: group A (all with RDF) and group B (one record at zero) give sem = [B], and
            // B's first record is returned even if A and B have different suppliers.
            var sem = grupos.Where(g => g.Any(e => e.Numero_RDF == 0)).ToList();
            if (sem.Count == 1)
                return sem[0][0];
            // With no pending group, a single remaining group is still returned, even though it
            // already has an RDF.
            if (sem.Count == 0 && grupos.Count == 1)
                return grupos[0][0];

            // Empate sem solução: dizer porquê — e, havendo fornecedores diferentes, pedir o fornecedor.
            if (sem.Count == 0)
            {
                // Reached only when no group is pending and more than one group remains.
                erros.Add($"Todos os compromissos com o nº {numero} já têm RDF.");
                return null;
            }
            // Blank supplier names are dropped, so the caller is asked for the supplier only when
            // at least two distinct non-empty names remain; otherwise it is sent to the screen.
            var fornecedores = sem.Select(g => (g[0].Nome_Fornecedor ?? "").Trim()).Where(n => n != "").Distinct().ToList();
            erros.Add(fornecedores.Count > 1
                ? $"Há vários compromissos com o nº {numero} sem RDF, de {string.Join(" e de ", fornecedores)}: diga o fornecedor."
                : $"Há vários compromissos com o nº {numero} sem RDF do mesmo fornecedor; trate-o no ecrã.");
            return null;
        }

        /// <summary>
        /// Os registos do compromisso simplificado: os do mesmo número que partilham a chave do
        /// simplificado do registo dado, sem os anulados.
        /// </summary>
        public List<DTOEncargo> RegistosSimplificado(DTOEncargo e)
        {
            // A null record, or one with no simplified key, yields an empty list without touching
            // the database.
            var chave = e == null ? "" : (e._KeyEncargoSimplificado ?? "").Trim();
            if (chave == "")
                return new List<DTOEncargo>();

            // Reuses DoNumero, so it shares the cache with Compromisso. Keys are compared trimmed,
            // as in EscolherDoNumero's grouping, but without its ASE and extra-budget filters.
            return DoNumero(e.Numero_Compromisso)
                .Where(x => (x._KeyEncargoSimplificado ?? "").Trim() == chave && !AnuladoNaBase(x))
                .OrderBy(x => x.PK_Encargo)
                .ToList();
        }

        // Um compromisso anulado assenta numa base vazia: sem fornecedor, sem valor.
        public static bool AnuladoNaBase(DTOEncargo e)
            => e.FK_Fornecedor == 0 && Math.Abs(e.Valor_TotalComIva) < 0.005;

        /// <summary>
        /// Fetches only the primary keys in ascending order, then loads each full record one by one
        /// through EncargosService. Keys whose load returns null are skipped, so the list can be
        /// shorter than the row count.
        /// </summary>
        private List<DTOEncargo> DoNumero(int numero)
        {
            // Hit only when a cached list exists and was read for this same number. An empty list
            // is cached too, so a missing number is not queried again.
            if (_doNumero != null && _numeroLido == numero)
                return _doNumero;

            var ds = DALContab.DB.Select(M_Encargo.Columns.PK_Encargo)
                .From(M_Encargo.Schema)
                .Where(M_Encargo.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
                .And(M_Encargo.Columns.AnoEconomico).IsEqualTo(_ctx.Ano)
                .And(M_Encargo.Columns.NumeroCompromisso).IsEqualTo(numero)
                .OrderAsc(M_Encargo.Columns.PK_Encargo)
                .ExecuteDataSet();

            var header = new EncargosService();
            var todos = new List<DTOEncargo>();
            // A data set without tables yields an empty list.
            if (ds.Tables.Count > 0)
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    var e = header.GetEncargo(Convert.ToInt32(dr[0], CultureInfo.InvariantCulture));
                    if (e != null) todos.Add(e);
                }

            // Both fields are set together, so the cache check never pairs a number with another
            // number's records.
            _numeroLido = numero;
            _doNumero = todos;
            return todos;
        }

        /// <summary>Estado do compromisso: o que o RDF da secretária conta dele, como o ecrã o diz.</summary>
        public EstadoCompromissoRDF Estado(DTOEncargo e)
        {
            // Mixes fields already on the record with extra service lookups keyed by the
            // commitment's primary key; every call goes to the database again and nothing is
            // cached.
            var svc = new EncargosService();
            var id = e.PK_Encargo;
            // The IRS record is judged by a non-zero key, so a returned object with key zero
            // counts as no IRS.
            var irs = svc.GetEncargoIRSTipoB(id, 0);

            // Paid and payment-authorised are inferred from the length of the trimmed date text
            // (at least 5 and more than 8 characters), so a null or empty date counts as neither.
            // Null lists from the services count as empty.
            return new EstadoCompromissoRDF
            {
                NumeroRDF = e.Numero_RDF,
                NumeroRequisicao = e.Numero_Requisicao,
                TemRN = (svc.GetLstIdRelacaoNecAssociada(id) ?? new List<int>()).Count > 0,
                FolhaCofre = e.FK_FolhaCofre != 0 || svc.CheckCompromissoPagoFolhaCofre(id),
                Pago = (e.Data_Pagamento ?? "").Trim().Length >= 5,
                AutorizadoPagamento = (e.Data_AutorizacaoPag ?? "").Trim().Length > 8,
                Anulado = svc.checkCompromissoAnulado(_ctx.Ano, id, e.FKEncargoSASE, e.Numero_RDF, e.Numero_Requisicao, e.Valor_TotalComIva, e._ExtraOrcamental),
                Estornado = e._FKEncargoEstornado > 0,
                ExtraOrcamental = e._ExtraOrcamental,
                Simplificado = !string.IsNullOrWhiteSpace(e._KeyEncargoSimplificado),
                Ase = e.FKEncargoSASE > 0,
                Transicao = new EncerramentoOrcamentalService().GetIdCompromissoTransitar(id, false) > 0,
                TemIRS = irs != null && irs.PK_EncargoIRS != 0,
                TemCentrosCusto = (svc.GetCentroCustosEncargo(id, false) ?? new List<DTOEncargoCentroCusto>()).Count > 0,
                FF541 = (e.Numero_FonteFinanc ?? "").Trim().StartsWith("541", StringComparison.Ordinal),
                TotalComIva = e.Valor_TotalComIva
            };
        }

        /// <summary>As rubricas orçamentadas do compromisso, lidas por 'GetProdutosEncargo'.</summary>
        public List<DTOEncargoProduto> Produtos(int idCompromisso)
        {
            // A null result becomes an empty list, so callers can iterate without checks.
            return new EncargosService().GetProdutosEncargo(idCompromisso) ?? new List<DTOEncargoProduto>();
        }

        /// <summary>O que já está gravado no RDF, para acrescentar a ele — e não estornar o que a secretária já fez.</summary>
        public List<DTOLancamentoContaPOC> LancamentosGuardados(int idCompromisso)
        {
            // Read for the context's year; a null result becomes an empty list.
            return new ContasService().GetLancamentoContaPOC_Encargos(idCompromisso, _ctx.Ano) ?? new List<DTOLancamentoContaPOC>();
        }

        // ——— Orçamento ———

        public int ProximoNumeroRDF() => new EncargosService().GetUltimoNumeroRDF(_ctx.Ano) + 1;

        public bool NumeroRDFJaExiste(int numero, int idCompromisso)
            => new EncargosService().CheckNumeroRDFJaExiste(_ctx.Ano, numero, idCompromisso);

        /// <summary>A data mais tardia que um documento já tem — é dela que a do RDF tem de respeitar.</summary>
        public DateTime? UltimaDataValida()
        {
            // DateTime.MinValue from the service means no earlier document and becomes null;
            // otherwise the time of day is dropped.
            var data = new EncargosService().GetUltimaDataValidaParaDataRDF(_ctx.Ano, _ctx.IdEscola, _ctx.TemAse);
            return data > DateTime.MinValue ? data.Date : null;
        }

        /// <summary>O aviso quando a data do RDF é anterior à do último documento, ou null se é válida.</summary>
        public string? DataRDFInvalida(int numero, DateTime data)
            => new EncargosService().CheckDataRDFValida(_ctx.IdEscola, _ctx.Ano, numero,
                RegrasRN.DataEcra(data))
                ? null
                : "A Data do Documento não pode ser inferior á data do ultimo Documento";

        /// <summary>O aviso da base quando não há verba para o montante dado, ou vazio se há.</summary>
        public string? Orcamento(int idFolio, int idClassificacao, double total)
            => new OrcamentoService().CheckOrcamentoDisponivelParaEncargos(_ctx.IdEscola, _ctx.Ano, idFolio, idClassificacao, total, _ctx.TemAse) ?? "";

        /// <summary>O disponível da rubrica e o que falta para o total pedido, calculados sobre as linhas de 'GetOrcamentosDespesaLinhas'. Sem falta, a lista vem vazia.</summary>
        public List<FaltaOrcamentoRN> Faltas(int idFolio, int idClassificacao, double total)
        {
            // At most one entry is ever added, so the list holds either nothing or this rubric's
            // single shortfall.
            var ret = new List<FaltaOrcamentoRN>();
            var svc = new OrcamentoService();
            // The folio is loaded only for its type, which is spoken back in the shortfall.
            var folio = new D_Folio(idFolio);

            // Numa rubrica do ano anterior com equivalência para este ano, o orçamento é o da equivalente.
            int idClassificacaoOrc = idClassificacao;
            // The equivalence lookup runs only for years from 2023 onward and only for a
            // classification marked ClassifAA that loaded from the database. A zero or negative
            // equivalent keeps the original id.
            if (_ctx.Ano >= 2023)
            {
                var classificacao = new D_ClassificacaoEconomica(idClassificacao);
                if (classificacao.ClassifAA && !classificacao.IsNew)
                {
                    int idEquivalente = new ClassificacaoEconomicaService().GetPkClassifDoAno_PeloPkAnoAnterior(_ctx.Ano, idClassificacao);
                    if (idEquivalente > 0)
                        idClassificacaoOrc = idEquivalente;
                }
            }

            // The name and the budget lines both use the equivalent id, so the rubric reported is
            // the one whose budget was checked.
            var clas = Classificacao(idClassificacaoOrc);
            var f = new FaltaOrcamentoRN
            {
                IdFolio = idFolio, IdClassificacao = idClassificacaoOrc,
                Folio = folio.TipoFolio,
                Rubrica = clas == null ? "" : RubricaVoz.Texto(clas.Classificacao_Economica, clas.Classif_Alinea, clas.Classif_SubAlinea, _ctx.Ano, ""),
                Necessario = UtilService.Arredonda(total, 2)
            };

            // A zero key means there is no spending budget for this folio and year.
            var pkOrcamento = svc.GetPKOrcamentosDespesa(_ctx.IdEscola, _ctx.Ano, idFolio);
            if (pkOrcamento == 0) // sem orçamento: a falta é do total todo
            {
                f.Disponivel = 0;
                f.Falta = f.Necessario;
                ret.Add(f);
                return ret;
            }

            var orcamento = svc.GetOrcamentosDespesa(pkOrcamento);

            // The lines cover the whole calendar year of the context, filtered by the budget
            // classification. A null dictionary counts as no lines, which gives zero totals.
            var linhasPorTipo = svc.GetOrcamentosDespesaLinhas(_ctx.IdEscola, orcamento, _ctx.Ano,
                new DateTime(_ctx.Ano, 1, 1), new DateTime(_ctx.Ano, 12, 31), false, _ctx.TemAse, idClassificacaoOrc);
            if (linhasPorTipo == null)
                linhasPorTipo = new Dictionary<string, List<DTOOrcamentoLinha>>();

            // Os totais das linhas: cabimentado, orçamentado e encargos assumidos.
            double totalCabimentado = 0, totalOrcamentado = 0, totalEncargos = 0;

            // Lines of every type are summed together.
            foreach (var linha in linhasPorTipo.Values.SelectMany(v => v))
            {
                totalCabimentado += linha._ValorPocCabimentos;
                totalOrcamentado += linha.Valor_Orcamentado;
                totalEncargos += linha.Encargos_Assumidos;
            }

            // Item1 is what fits and Item2 the shortfall; a shortfall of zero means the request is
            // covered and the list stays empty.
            var conta = FaltaOrcamento(total, totalCabimentado, totalOrcamentado, totalEncargos);
            if (conta.Item2 <= 0)
                return ret;

            // A negative availability is reported as zero, while the shortfall keeps its computed
            // value.
            f.Disponivel = Math.Max(0, conta.Item1);
            f.Falta = conta.Item2;
            ret.Add(f);
            return ret;
        }

        /// <summary>O disponível de uma rubrica (o cabimentado sem os encargos assumidos, mais o
        /// orçamentado além do cabimentado) e o que falta para cobrir o montante pedido.</summary>
        public static Tuple<double, double> FaltaOrcamento(double total, double totalCabimentado, double totalOrcamentado, double totalEncargos)
        {
            // Every step is rounded to two decimals. Example: cabimentado 1000, orçamentado 1500,
            // encargos 800 and a request of 900. Autonomy is 200 and surplus 500, so 700 fits. 900
            // exceeds 200 and leaves 700, which exceeds 500, so the shortfall is 200. A request of
            // 600 leaves 400, within the surplus, so the shortfall is 0.
            var autonomia = UtilService.Arredonda(totalCabimentado - totalEncargos, 2);
            var excedente = UtilService.Arredonda(totalOrcamentado - totalCabimentado, 2);
            var cabe = UtilService.Arredonda(autonomia + excedente, 2);

            var falta = 0d;
            // A request within autonomy never reaches the surplus test and reports no shortfall,
            // even when the surplus is negative.
            if (total > autonomia)
            {
                var resto = UtilService.Arredonda(total - autonomia, 2);
                if (resto > excedente)
                    falta = UtilService.Arredonda(resto - excedente, 2);
            }
            return Tuple.Create(cabe, falta);
        }

        // ——— Rubricas, lançamentos‑tipo e analítica ———

        /// <summary>A designação da rubrica tal como o ecrã a mostra.</summary>
        public string RubricaCompleta(int idClassificacao)
            => new ClassificacaoEconomicaService().GetClassificacaoEconomicaCompleta(idClassificacao);

        /// <summary>
        /// Caches the result per id, including null when the service finds nothing, so a missing
        /// classification is not queried again.
        /// </summary>
        public DTOClassificacaoEconomica Classificacao(int idClassificacao)
        {
            if (!_classificacoes.TryGetValue(idClassificacao, out var c))
            {
                var lst = new ClassificacaoEconomicaService().GetClassificacoesEconomicas(new List<int> { idClassificacao });
                c = (lst ?? new List<DTOClassificacaoEconomica>()).FirstOrDefault();
                _classificacoes[idClassificacao] = c;
            }
            return c;
        }

        /// <summary>
        /// As contas POC de um tipo de movimento que a operação aceita: primeiro as que o
        /// mapeador oficial propõe para a rubrica, depois todo o plano aceite, que cobre qualquer
        /// conta que o participante nomeie. Um texto restringe pelo código ou pela descrição.
        /// </summary>
        public List<ContaRDFVoz> Contas(string rubricaCompleta, string tipo, string texto)
        {
            // An unknown movement type yields no accounts before any lookup; gastos, existencias
            // and ativo select accounts beginning with 6, 3 and 4.
            var digito = Digito(tipo);
            if (digito == "")
                return new List<ContaRDFVoz>();

            // Official proposals must start with that digit and pass RegrasRDF.ContaAceite for the
            // type.
            var propostas = (MapeadorPOC_Oficial.GetClassificacaoPoceOficial(_ctx.Ano, rubricaCompleta ?? "") ?? new List<MapeadorPOC_Oficial.LClassifPOCE>())
                .Where(x => !string.IsNullOrWhiteSpace(x._ContaPOCE) && x._ContaPOCE.StartsWith(digito, StringComparison.Ordinal)
                            && RegrasRDF.ContaAceite(tipo, x._ContaPOCE))
                .Select(x => new ContaRDFVoz { Conta = x._ContaPOCE.Trim(), Descricao = (x._DescricaoContaPOCE ?? "").Trim() })
                .ToList();

            var pesquisa = (texto ?? "").Trim();
            // With no search text and at least one proposal, only the proposals are offered (up to
            // ten) and the plan is not loaded.
            if (pesquisa == "" && propostas.Count > 0)
                return propostas.Take(10).ToList();

            // Loads the school's plan restricted to that first digit.
            var plano = new ContasService().CarregaContasNoPlano(_ctx.IdEscola, _ctx.Ano, new List<string> { digito }, true, true, false);
            if (plano == null) plano = new List<DTOContas>();
            IEnumerable<ContaRDFVoz> todas = plano
                .Where(x => !string.IsNullOrWhiteSpace(x._CodigoConta) && RegrasRDF.ContaAceite(tipo, x._CodigoConta))
                .Select(x => new ContaRDFVoz { Conta = x._CodigoConta.Trim(), Descricao = (x._DescricaoConta ?? "").Trim() });

            // Proposals come first, so when the same code appears in both lists, ignoring dots and
            // spaces, the proposal's description is kept.
            var numeradas = propostas.Concat(todas)
                .GroupBy(x => SemPontos(x.Conta))
                .Select(g => g.First());

            if (pesquisa != "")
            {
                // The text is tried both as a code prefix, after dropping dots and spaces, and as
                // a description fragment without accents. Example: '62.1' matches 621 and 6211,
                // and 621 is put first as the exact code while the others keep their order; 'agua'
                // matches descriptions containing 'ÁGUA'.
                var numero = SemPontos(pesquisa);
                var procura = Normalizar(pesquisa);
                numeradas = numeradas
                    .Where(x => numero != "" && SemPontos(x.Conta).StartsWith(numero, StringComparison.Ordinal) || Normalizar(x.Descricao).Contains(procura))
                    .OrderBy(x => numero != "" && SemPontos(x.Conta) == numero ? 0 : 1);
            }
            // Without text this returns the first ten accounts after merging, which is the plan
            // alone when there were no proposals.
            return numeradas.Take(10).ToList();
        }

        /// <summary>Uma página dos lançamentos‑tipo ativos, por sigla.</summary>
        public PaginaLancamentosTipo LancamentosTipo(string texto, int pagina)
        {
            // Null or blank text normalises to empty and keeps every active template.
            var procura = Normalizar(texto);
            // A procura compara sem acentos e em maiúsculas; a ordenação é a portuguesa, sem distinguir maiúsculas.
            var todos = (LancamentosTipoService.GetLancamentosTipo(true) ?? Enumerable.Empty<DTOLancamentoTipo>())
                .Select(x => new LancamentoTipoVoz { Id = x.PK_LancamentosTipo, Sigla = (x.Sigla ?? "").Trim(), Nome = (x.Nome ?? "").Trim() })
                .Where(x => procura == "" || Normalizar(x.Sigla).Contains(procura) || Normalizar(x.Nome).Contains(procura))
                .OrderBy(x => x.Sigla, StringComparer.Create(new CultureInfo("pt-PT"), true))
                .ToList();

            // Pages below 1 become page 1. A page past the end returns an empty item list with the
            // true total, so the caller can tell the range.
            var p = pagina < 1 ? 1 : pagina;
            return new PaginaLancamentosTipo
            {
                Pagina = p,
                Total = todos.Count,
                Itens = todos.Skip((p - 1) * TamanhoPagina).Take(TamanhoPagina).ToList()
            };
        }

        /// <summary>Todos os lançamentos‑tipo ativos, para a voz os desambiguar com opções.</summary>
        public List<LancamentoTipoVoz> TodosLancamentosTipo()
            => (LancamentosTipoService.GetLancamentosTipo(true) ?? Enumerable.Empty<DTOLancamentoTipo>())
                .Select(x => new LancamentoTipoVoz { Id = x.PK_LancamentosTipo, Sigla = (x.Sigla ?? "").Trim(), Nome = (x.Nome ?? "").Trim() })
                .ToList();

        /// <summary>
        /// As linhas analíticas do lançamento‑tipo, convertidas para a data do RDF. Se a
        /// conversão deixa por desenhar alguma conta que o lançamento‑tipo usava, o lançamento
        /// não vale e as contas dizem‑se.
        /// </summary>
        public List<LinhaAnaliticaVoz> LinhasDoLancamentoTipo(int id, DateTime dataRDF, List<string> erros)
        {
            // Delegates the work, then turns any dropped account into a refusal, so a partly
            // converted template is never returned.
            var ignoradas = new List<string>();
            var linhas = LinhasComIgnoradas(id, dataRDF, erros, ignoradas, out var sigla, out _);
            // Errors already in the caller's list before this call also give an empty result,
            // since the check is on the whole list.
            if (erros.Count > 0)
                return new List<LinhaAnaliticaVoz>();
            if (ignoradas.Count > 0)
            {
                // Example: a date in March 2025 belongs to school year 2024 and is spoken as
                // 2024/2025.
                erros.Add("O lançamento-tipo " + sigla + " tem contas que não existem no ano letivo " + AnoLetivoTexto(dataRDF) + ": " + string.Join(", ", ignoradas) + ". Escolha outro lançamento-tipo.");
                return new List<LinhaAnaliticaVoz>();
            }
            return linhas;
        }

        /// <summary>A variante que devolve também as contas do lançamento‑tipo que a conversão ignorou, e o que o lançamento‑tipo é (sigla e nome), para o confronto e para os dizer.</summary>
        public List<LinhaAnaliticaVoz> LinhasComIgnoradas(int id, DateTime dataRDF, List<string> erros, List<string> ignoradas, out string sigla, out string nome)
        {
            // The out values are set first, so they are empty strings on every early return.
            sigla = "";
            nome = "";
            var lt = LancamentosTipoService.GetLancamentoTipoComLinhas(id);
            // A null template and a non-positive key both count as missing.
            if (lt == null || lt.PK_LancamentosTipo <= 0)
            {
                erros.Add("O lançamento-tipo não existe.");
                return new List<LinhaAnaliticaVoz>();
            }
            sigla = (lt.Sigla ?? "").Trim();
            nome = (lt.Nome ?? "").Trim();

            // Sem linhas, a conversão não dá erro: devolvia 0,00 e o RDF avançava calado.
            var linhasLT = (lt.LinhasLancamento ?? Enumerable.Empty<DTOLancamentoTipo.Linha>()).ToList();
            if (linhasLT.Count == 0)
            {
                erros.Add("O lançamento-tipo " + sigla + " não tem linhas.");
                return new List<LinhaAnaliticaVoz>();
            }

            // A conversão filtra as linhas do lançamento-tipo pelos tipos de ensino marcados na instalação.
            var analitica = LancamentosTipoService.ConverteLancamentoTipoParaAnalitica(
                lt, _ctx.Ano, dataRDF.Date,
                ApplicationHelper.TemRegular(), ApplicationHelper.TemProfissional(),
                ApplicationHelper.TemRecorrente(), ApplicationHelper.TemEfa());

            // A null conversion result is treated as no lines, which then marks every template
            // account as dropped.
            var convertidas = (analitica == null ? new List<DTOAnalitica.Linha>() : analitica.GetLinhasInfoAnalitica()).ToList();

            // As contas do lançamento-tipo que a conversão não desenhou, pelo código do nível 5.
            var desenhadas = new HashSet<string>(convertidas.Select(l => l.CodNivel5 ?? ""));
            // The match is on the untrimmed level-5 code, while the codes reported are trimmed and
            // deduplicated. The converted lines are returned as well, so the caller has both.
            ignoradas.AddRange(linhasLT.Where(o => !desenhadas.Contains(o.CodNivel5 ?? ""))
                .Select(o => (o.CodNivel5 ?? "").Trim()).Distinct());

            return convertidas.Select(ParaVoz).ToList();
        }

        /// <summary>Os códigos de nível 5 dados que não existem na analítica do ano letivo da data do RDF.</summary>
        public List<string> ContasAnaliticaInexistentes(IEnumerable<string> codigosNivel5, DateTime dataRDF)
        {
            // Loads every analytic code for the school year of the date, not for the budget year;
            // null codes count as empty strings on both sides.
            var existentes = new HashSet<string>((DadosAnaliticaService.GetListaDadosAnaliticaCodigoTodos(AnoLetivo(dataRDF)) ?? Enumerable.Empty<DTODadosAnalitica>()).Select(x => x.CodNivel5 ?? ""));
            // The result keeps the order of first appearance, with duplicates removed.
            return codigosNivel5.Where(c => !existentes.Contains(c ?? "")).Distinct().ToList();
        }

        /// <summary>O código da escola, dos dados da escola.</summary>
        public string CodigoEscolaMisi()
        {
            // Missing school data yields an empty string rather than null.
            var esc = DadosEscola();
            return esc != null ? (esc.CodigoEscola ?? "").Trim() : "";
        }

        /// <summary>O nome da escola onde o RDF se faz.</summary>
        public string NomeEscola()
        {
            var esc = DadosEscola();
            return esc != null ? (esc.NomeEscola ?? "").Trim() : "";
        }

        /// <summary>
        /// Null texts become empty strings, and the source line is kept in Origem so the caller
        /// still has the original object.
        /// </summary>
        public static LinhaAnaliticaVoz ParaVoz(DTOAnalitica.Linha l)
            => new LinhaAnaliticaVoz
            {
                CodNivel1 = l.CodNivel1 ?? "", CodNivel2 = l.CodNivel2 ?? "", CodNivel3 = l.CodNivel3 ?? "", CodNivel4 = l.CodNivel4 ?? "", CodNivel5 = l.CodNivel5 ?? "",
                Nivel1 = l.Nivel1 ?? "", Nivel2 = l.Nivel2 ?? "", Nivel3 = l.Nivel3 ?? "", Nivel4 = l.Nivel4 ?? "", Nivel5 = l.Nivel5 ?? "",
                ContaAnalitica = l.ContaAnalitica ?? "", ContaRefletida = l.ContaRefletida ?? "",
                NumAlunos = l.NumAlunos, Valor = l.Valor, TipoEnsino = l.TipoEnsino, Origem = l
            };

        /// <summary>O ano letivo a que a data pertence: de setembro até agosto pertence ao ano que começou em setembro.</summary>
        public static int AnoLetivo(DateTime data) => data.Month < 9 ? data.Year - 1 : data.Year;

        /// <summary>
        /// Example: 15 October 2024 gives 2024/2025, and 15 August 2025 also gives 2024/2025.
        /// </summary>
        private static string AnoLetivoTexto(DateTime data) { var a = AnoLetivo(data); return a + "/" + (a + 1); }

        /// <summary>
        /// A null result from the service is not cached, so it is requested again on the next call.
        /// </summary>
        private DTODadosEscola DadosEscola()
        {
            if (_escola == null)
                _escola = new EscolaService().GetValoresDTODadosEscola(_ctx.IdEscola, _ctx.LogIP);
            return _escola;
        }

        // ——— Apoio ———

        private static string Digito(string tipo)
        {
            // The comparison is trimmed and case-insensitive but does not fold accents, so only
            // the spellings shown match.
            switch ((tipo ?? "").Trim().ToLowerInvariant())
            {
                case "gastos": return "6";
                case "existencias": return "3";
                case "ativo": return "4";
                default: return "";
            }
        }

        /// <summary>
        /// Null becomes empty; this lets account codes be compared regardless of dot or space
        /// grouping.
        /// </summary>
        private static string SemPontos(string conta)
            => (conta ?? "").Replace(".", "").Replace(" ", "").Trim();

        /// <summary>
        /// Decomposes to FormD, drops the combining marks, then upper-cases, so 'Água' becomes
        /// 'AGUA'.
        /// </summary>
        private static string Normalizar(string texto)
        {
            var semAcento = (texto ?? "").Trim().Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var c in semAcento)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            return sb.ToString().ToUpperInvariant();
        }
    }
}
