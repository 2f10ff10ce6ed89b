/*
 * Searches suppliers, prices their products and resolves each spoken needs-report line to a fólio
 * and a rubrica, all for one ContextoOperacao (school, year, ASE flag). CatalogoRN fills its
 * caches of fólios, VAT rates, products per supplier and rubricas per product and per fólio on
 * first use and keeps them for its lifetime, so one instance keeps seeing the data as first read.
 * Resolver does the central work: it finds the product in the supplier cache and prices it, takes
 * the fólio from the request or from Historico through Sugestao, intersects the product's and the
 * fólio's rubricas, and then picks one rubrica or writes the ambiguity into the caller's error
 * list. ParaDto and ParaLinha map resolved lines to and from DTORelacaoNecessidadesValor. RN loads
 * a report, ForaDaVoz gives the first reason it must be handled on screen, and Resumo puts both
 * together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.DALContab;
using LinhasContratoValoresRN = ContabilidadeDAL.DALDTOs.DTOContratacaoPublica.LinhasContratoValoresRN;

namespace ContabilidadeDAL.Acessibilidade {
public class CatalogoRN {
  /// <summary>
  /// pt-PT comparison used by Fornecedores so that a search term matches names regardless of case
  /// and accents.
  /// </summary>
  static readonly CompareInfo Comparacao = new CultureInfo("pt-PT").CompareInfo;
  readonly ContextoOperacao _ctx;
  /// <summary>
  /// Filled once by Folios() and never refreshed, so a fólio that changes state mid-session still
  /// counts as before.
  /// </summary>
  List<DTOFolio> _folios;
  /// <summary>
  /// Id of an IVA row mapped to its rate, loaded on the first TaxaIva call.
  /// </summary>
  Dictionary<int, double> _taxas;
  /// <summary>
  /// Per-instance caches keyed by supplier id, product id and fólio id; each list is built once and
  /// reused by Resolver, Produtos, Sugestao and ParaDto.
  /// </summary>
  readonly Dictionary<int, List<DTOProduto>> _produtos = new Dictionary<int, List<DTOProduto>>();
  readonly Dictionary<int, List<DTORelacaoProdutoClassEc>> _classifProduto = new Dictionary<int, List<DTORelacaoProdutoClassEc>>();
  readonly Dictionary<int, List<DTOClassificacaoEconomica>> _classifFolio = new Dictionary<int, List<DTOClassificacaoEconomica>>();

  // ---------------------------------------------------------------- leitura
  public CatalogoRN(ContextoOperacao ctx) { _ctx = ctx; }

  public List<FornecedorRN> Fornecedores(string texto) {
    var termo = (texto ?? "").Trim();
    // Null from the service becomes an empty list, so an empty result returns no suppliers rather
    // than throwing.
    var todos = new FornecedorService().GetListaFornecedoresComIndicacaoClassifInativasAtivas(_ctx.IdEscola, _ctx.Ano) ?? new List<DTOGenericoIDValue>();
    const string APAGADO = "(*)";
    var encontrados = new List<FornecedorRN>();
    foreach (var f in todos) {
      int id;
      var nome = (f.Valor_Tabela ?? "").Trim();
      // Names that end in "(*)" lose the marker before matching and display, e.g. "Papelaria
      // Central (*)" becomes "Papelaria Central".
      if (nome.EndsWith(APAGADO)) nome = nome.Substring(0, nome.Length - APAGADO.Length).TrimEnd();
      // Rows whose key is not a positive integer are skipped.
      if (!int.TryParse(f.PK_Tabela, out id) || id <= 0) continue;
      // An empty or blank term keeps every supplier; otherwise "grafica" finds "Gráfica Norte"
      // because IgnoreNonSpace drops accents.
      if (termo == "" || Comparacao.IndexOf(nome, termo, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0) encontrados.Add(new FornecedorRN { IdFornecedor = id, Nome = nome });
    }
    // Sorted by name and cut to the first 10, so a broad term only ever returns 10 suppliers.
    return encontrados.OrderBy(f => f.Nome, StringComparer.CurrentCulture).Take(10).ToList();
  }

  public List<ProdutoRN> Produtos(int idFornecedor) {
    var produtos = ProdutosDoFornecedor(idFornecedor);
    // A single price query for all the supplier's products; a product with no price keeps 0 from
    // TryGetValue.
    var precos = new ProdutoService().GetUltimoPrecoUnitarioProdutos(produtos.Select(p => p.PK_Produto).Distinct().ToList()) ?? new Dictionary<int, double>();
    var resultado = new List<ProdutoRN>();
    foreach (var produto in produtos.OrderBy(x => x.Nome_Produto, StringComparer.CurrentCulture)) {
      double preco;
      precos.TryGetValue(produto.PK_Produto, out preco);
      DTOFolio folio;
      DTOClassificacaoEconomica classif;
      // Runs the history query once per product, without caching.
      Sugestao(produto.PK_Produto, out folio, out classif);
      // FK_IVA 0 gives rate 0 without a lookup; Rubricas lists every allowed rubrica text once,
      // across all fólios.
      resultado.Add(new ProdutoRN {
        IdProduto = produto.PK_Produto,
        Nome = (produto.Nome_Produto ?? "").Trim(),
        PrecoUnitario = preco,
        TaxaIva = produto.FK_IVA == 0 ? 0 : TaxaIva(produto.FK_IVA),
        Rubricas = ClassifDoProduto(produto.PK_Produto).Select(c => RubricaVoz.Texto(c.Classificacao_Economica, c._ClassifAlinea, c._ClassifSubAlinea, _ctx.Ano, c._DescricaoClassificacao)).Distinct().ToList(),
        // Só é sugestão se o fólio e a rubrica servirem hoje: o que não serve morre aqui, em silêncio
        FolioSugerido = classif == null ? 0 : folio.Tipo_Folio,
        RubricaSugerida = classif == null ? "" : Texto(classif)
      });
    }
    return resultado;
  }

  /// <summary>
  /// Lazy: the service is called once per instance, and only fólios that RegrasRN.FolioServe
  /// accepts for this year's FF_119 value are kept.
  /// </summary>
  public List<DTOFolio> Folios() {
    if (_folios == null) {
      // A regra (activo / tem fonte / serve o ano) vive em RegrasRN
      var ff119 = FFService.GetFF_119(_ctx.Ano, "") ?? "";
      _folios = (new FolioService().GetFolios(_ctx.IdEscola, _ctx.Ano, false) ?? new List<DTOFolio>()).Where(f => RegrasRN.FolioServe(f.Ativo, f.Descricao_FonteFinanciamento, ff119)).ToList();
    }
    return _folios;
  }

  // Regra de resposta à Voz para uma linha pedida pela Voz
  public LinhaRNVoz Resolver(int idFornecedor, PedidoLinhaRN p, bool exigeFolio, List<string> erros) {
    // Only products from the cached list of this supplier count, and that list already excludes
    // products with a school internal code.
    var produto = ProdutosDoFornecedor(idFornecedor).FirstOrDefault(x => x.PK_Produto == p.IdProduto);
    // The only null return; every later failure still returns the partly built line, so callers
    // must check erros rather than the result.
    if (produto == null) { erros.Add("O produto " + p.IdProduto + " não é deste fornecedor."); return null; }
    var nome = (produto.Nome_Produto ?? "").Trim();
    var preco = 0d;
    // A price sent in the request wins; otherwise the last recorded price is used, or 0 if there
    // is none.
    if (p.PrecoUnitario.HasValue) preco = p.PrecoUnitario.Value;
    else { var precos = new ProdutoService().GetUltimoPrecoUnitarioProdutos(new List<int> { produto.PK_Produto }) ?? new Dictionary<int, double>(); precos.TryGetValue(produto.PK_Produto, out preco); }
    var taxa = produto.FK_IVA == 0 ? 0 : TaxaIva(produto.FK_IVA);
    // IdIva 0 is stored as 1 with rate 0. Iva formats the rate times 100 with two decimals in the
    // current culture, e.g. 0.23 gives 23 and two decimals plus "%". The total is computed from
    // the price rounded to 3 decimals, while PrecoUnitario keeps the unrounded value.
    var linha = new LinhaRNVoz { IdProduto = produto.PK_Produto, Produto = nome, Quantidade = p.Quantidade, PrecoUnitario = preco, IdIva = produto.FK_IVA == 0 ? 1 : produto.FK_IVA, TaxaIva = taxa, Iva = (taxa * 100).ToString("0.00") + "%", Total = RegrasRN.TotalLinha(p.Quantidade, UtilService.Arredonda(preco, 3), taxa), Rubrica = "" };
    // Validation errors are added, but resolution continues so the fólio and rubrica errors can be
    // reported together.
    erros.AddRange(RegrasRN.ValidarLinha(linha));

    var haFolio = p.IdFolio > 0 || !string.IsNullOrWhiteSpace(p.Folio);
    DTOFolio folio = null;
    // An explicit IdFolio takes precedence; a spoken fólio number is matched against Tipo_Folio
    // through ValidadorOrcamento.MesmoNumero, and only the first match is used.
    if (p.IdFolio > 0) folio = Folios().FirstOrDefault(f => f.PK_Folio == p.IdFolio);
    else if (haFolio) folio = Folios().FirstOrDefault(f => ValidadorOrcamento.MesmoNumero(f.Tipo_Folio.ToString(CultureInfo.InvariantCulture), p.Folio));
    // A fólio that was asked for but is not among the usable fólios stops resolution, and the
    // history is never consulted.
    if (haFolio && folio == null) { erros.Add((p.IdFolio > 0 ? "O fólio indicado já não serve para esta RN" : "O fólio " + p.Folio.Trim() + " não serve para esta RN") + " (não existe, está inativo ou é de outra medida)."); return linha; }

    // Sem fólio, põe-se o que o produto usou da última vez.
    DTOClassificacaoEconomica classifHist; DTOFolio histFolio;
    Sugestao(produto.PK_Produto, out histFolio, out classifHist);
    // Sugestao returns a non-null classif only together with its fólio, so histFolio is set
    // whenever classifHist is; FolioSugerido marks that the fólio came from history.
    if (folio == null && classifHist != null) { folio = histFolio; linha.FolioSugerido = true; }
    // Without any fólio the line is returned unassigned; this is an error only when a fólio is
    // required or a rubrica was given, because a rubrica needs a fólio.
    if (folio == null) { if (exigeFolio || !string.IsNullOrWhiteSpace(p.Rubrica)) erros.Add("Indique o fólio de " + nome + "."); return linha; }
    if (string.IsNullOrWhiteSpace(folio.Descricao_FonteFinanciamento)) { erros.Add("Fonte de Financiamento inválida (fólio " + folio.Tipo_Folio + ")."); return linha; }
    if (string.IsNullOrWhiteSpace(folio.Descricao_Atividade)) { erros.Add("Atividade inválida (fólio " + folio.Tipo_Folio + ")."); return linha; }

    // As rubricas que o produto pode ter nesse fólio. Vazia -> para
    var doFolio = RubricasDoProdutoNoFolio(produto.PK_Produto, folio.PK_Folio);
    // Only rubricas that are both linked to the product and present in the fólio are allowed; an
    // empty intersection ends resolution.
    if (doFolio.Count == 0) { erros.Add("O produto " + nome + " não tem rubricas do fólio " + folio.Tipo_Folio + "."); return linha; }

    DTOClassificacaoEconomica classif = null;
    if (p.IdClassificacao > 0) {
      // An explicit rubrica id must be in the intersection, otherwise it is reported as no longer
      // valid.
      classif = doFolio.FirstOrDefault(c => c.PK_ClassificacaoEconomica == p.IdClassificacao);
      if (classif == null) { erros.Add("A rubrica já não serve para " + nome + " no fólio " + folio.Tipo_Folio + "."); return linha; }
    } else if (!string.IsNullOrWhiteSpace(p.Rubrica)) {
      // Spoken text is matched against each allowed rubrica's Texto; zero matches lists up to five
      // options, and several matches asks which one.
      var candidatos = RubricaVoz.Filtrar(doFolio, p.Rubrica, Texto);
      if (candidatos.Count == 0) { erros.Add("A rubrica " + p.Rubrica.Trim() + " não serve para " + nome + " no fólio " + folio.Tipo_Folio + ". Pode ser: " + Lista(doFolio) + "."); return linha; }
      if (candidatos.Count > 1) { erros.Add("Para " + nome + " no fólio " + folio.Tipo_Folio + " a rubrica pode ser: " + Lista(candidatos) + ". Qual delas?"); return linha; }
      classif = candidatos[0];
    } else if (classifHist != null && histFolio.PK_Folio == folio.PK_Folio) {
      // O produto usou esta rubrica da última vez neste fólio: não se pergunta outra vez
      classif = doFolio.FirstOrDefault(c => c.PK_ClassificacaoEconomica == classifHist.PK_ClassificacaoEconomica);
    }
    // Só tem uma: resolve-se sozinho. Várias e nenhuma indicada: pergunta-se
    if (classif == null && doFolio.Count == 1) classif = doFolio[0];
    if (classif == null) {
      // With nothing asked for and nothing required, the line is returned without fólio and the
      // suggestion flag is cleared, with no error added.
      if (!haFolio && !exigeFolio) { linha.FolioSugerido = false; return linha; }
      erros.Add("Indique a rubrica de " + nome + " no fólio " + folio.Tipo_Folio + ": " + Lista(doFolio) + ".");
      return linha;
    }
    // Reached only with both a fólio and a rubrica; these four fields are what ParaDto later
    // checks.
    linha.IdFolio = folio.PK_Folio;
    linha.Folio = folio.Tipo_Folio;
    linha.IdClassificacao = classif.PK_ClassificacaoEconomica;
    linha.Rubrica = Texto(classif);
    return linha;
  }

  // O objecto da gravação: um fólio e uma rubrica só
  public DTORelacaoNecessidadesValor ParaDto(LinhaRNVoz l) {
    // Lines with IdFolio 0 pass through and are saved with zero ids and empty fólio and rubrica
    // texts.
    var folio = l.IdFolio > 0 ? Folios().FirstOrDefault(f => f.PK_Folio == l.IdFolio) : null;
    var classif = folio == null ? null : ClassifDoFolio(folio.PK_Folio).FirstOrDefault(c => c.PK_ClassificacaoEconomica == l.IdClassificacao);
    // Foi resolvida à entrada: se chegou aqui sem isto, algo mudou a meio
    if (l.IdFolio > 0 && (folio == null || classif == null)) throw new InvalidOperationException("Linha sem fólio ou rubrica válidos: " + l.Produto);
    // The price is stored rounded to 3 decimals. Remaining positional arguments are fixed zeros,
    // empty strings, false, null and DateTime.MinValue; only the cabimento and autorização flags
    // come from the line.
    return new DTORelacaoNecessidadesValor(0, l.IdProduto, l.Produto, l.Quantidade, UtilService.Arredonda(l.PrecoUnitario, 3), l.IdIva, l.Iva, l.Total,
      0.0, classif == null ? 0 : classif.PK_ClassificacaoEconomica, classif == null ? "" : classif.Classificacao_Economica,
      folio == null ? 0 : folio.PK_Folio, folio == null ? "" : folio.Tipo_Folio.ToString(CultureInfo.InvariantCulture), "", folio == null ? "" : folio.Descricao_FonteFinanciamento, folio == null ? "" : folio.Descricao_Atividade,
      l.Cabimentada, l.Autorizada, "0", "0", 0, 0, 0, classif == null ? "" : classif.Classif_Alinea, classif == null ? "" : classif.Classif_SubAlinea,
      false, null, DateTime.MinValue, "");
  }

  // DTO de leitura -> linha da Voz
  public LinhaRNVoz ParaLinha(DTORelacaoNecessidadesValor v) {
    // A blank or non-numeric Tipo_Folio leaves folioNum at 0.
    int folioNum; int.TryParse((v.Tipo_Folio ?? "").Trim(), out folioNum);
    return new LinhaRNVoz {
      IdProduto = v.FK_Produto, Produto = (v.Nome_Produto ?? "").Trim(),
      Quantidade = v.Quantidade_Necessaria, PrecoUnitario = v.Valor_Unitario, IdIva = v.FK_Iva, Iva = v.Valor_IVA ?? "",
      Total = UtilService.Arredonda(v.ValorTotal_ComIva, 2),
      IdFolio = v.FK_Folio, Folio = folioNum, IdClassificacao = v.FK_ClassificacaoEconomica,
      Rubrica = v.FK_ClassificacaoEconomica == 0 ? "" : RubricaVoz.Texto(v.Nome_ClassificacaoEconomica, v._AlineaClassifEcon, v._SubAlineaClassifEcon, _ctx.Ano, ""),
      Cabimentada = v.Cabimentacao_Aceite, Autorizada = v.Autorizacao_Aceite
    };
  }

  public double Disponivel(int idFolio, int idClassificacao)
    => new SNCOrcamentoService().GetValorDisponivelParaCabimento_OrcDesp(_ctx.IdEscola, _ctx.Ano, idClassificacao, idFolio, _ctx.TemAse);

  // Diz, de cada uma, se falta criar a linha no orçamento ou se basta reforçar.
  public void CompletarTipos(List<FaltaOrcamentoRN> faltas) {
    // Budget lookup for each missing item, tried in list order.
    var resolucao = new ResolucaoOrcamento(_ctx);
    foreach (var f in faltas) {
      string erro;
      var orc = resolucao.Orcamento(f.Folio.ToString(CultureInfo.InvariantCulture), out erro);
      // If the fólio has no budget, the gap is a missing budget rather than a missing line, so the
      // rubrica is not checked.
      if (orc == null) { f.Tipo = "orcamento_folio"; continue; }  // sem orçamento não há linha para criar: a falta é outra
      var alvo = RubricaVoz.Normalizar(f.Rubrica);
      // Budget line codes and the rubrica are both compared after RubricaVoz.Normalizar; the first
      // match is used.
      var linha = resolucao.Linhas(orc).FirstOrDefault(l => RubricaVoz.Normalizar(resolucao.Codigo(l)) == alvo);
      // Linha inexistente ou vazia: é inicial (cria). Com valor: é reforço
      f.Tipo = linha == null || linha.Valor_Orcamentado == 0 ? "inicial" : "reforco";
    }
  }

  // ---------------------------------------------------------------- RN
  // Lê a RN e as suas linhas
  public bool RN(int numero, out DTORelacaoNecessidades dto, out List<LinhasContratoValoresRN> linhas) {
    // Out values are reset first, so on false dto is null and linhas is an empty list.
    dto = null; linhas = new List<LinhasContratoValoresRN>();
    if (numero <= 0) return false;
    var svc = new RelacaoNecessidadesService();
    var pk = svc.GetPkRelacaoNecessidades(numero, _ctx.Ano);   // número + ano: um número serve vários anos
    if (pk <= 0) return false;
    dto = svc.GetRelacaoNecessidades(_ctx.IdEscola, _ctx.Ano, pk, _ctx.TemAse);
    // A DTO whose key differs from the one requested is treated as not found.
    if (dto == null || dto.PK_RelacaoNecessidades != pk) { dto = null; return false; }
    // A null result from the service keeps the empty list set above.
    linhas = svc.GetListaRelacaoNecessidadesValoresContrato(dto, false) ?? linhas;
    return true;
  }

  // O que faz com que não seja da Voz, ou "" se for
  public string ForaDaVoz(DTORelacaoNecessidades dto, List<LinhasContratoValoresRN> linhas) {
    // The checks run in a fixed order and the first one that matches gives the message; "" means
    // the report can be handled by voice.
    var aviso = "A RN nº " + dto.Numero_Relacao;
    if (dto.FK_RelacaoNecessidadesSASE > 0) return aviso + " é do ASE: use o ecrã.";
    if (dto._RelacaoEncerrada) return aviso + " tem o cabimento encerrado.";
    // The effective medida takes the first line's funding source name when there are lines, and
    // only medida 17 passes.
    var medida = RegrasRN.MedidaEfetiva(dto.Medida, linhas.Count > 0 ? linhas[0].RNValor.Nome_FonteFinanciamento : "");
    if (medida != RegrasRN.Medida) return aviso + " é da medida " + medida + ": use o ecrã.";
    // An empty report is rejected only after the ASE, closing and medida checks.
    if (linhas.Count == 0) return aviso + " não tem produtos: use o ecrã.";
    if (linhas.Any(i => i.RNValor.FK_RDF != 0 || i.RNValor.FK_Requisicao != 0)) return aviso + " já tem requisição ou RDF: use o ecrã.";
    // Economato, produtos manuais e contratos têm fluxo do ecrã
    if (linhas.Any(i => i.RNValor.Economato)) return aviso + " tem produtos de economato: use o ecrã.";
    // One service instance is shared by the per-line check for an internal school code.
    var produtos = new ProdutoService();
    if (linhas.Any(i => produtos.CheckProdutoTemCodigoInternoEscola(i.RNValor.FK_Produto))) return aviso + " tem produtos manuais: use o ecrã.";
    if (linhas.Any(i => i.Fk_ContratoValor > 0)) return aviso + " está associada a um contrato: use o ecrã.";
    // Only lines with a non-zero total must have both a fólio and a rubrica; zero-total lines may
    // lack them.
    var semClassif = linhas.FirstOrDefault(i => i.RNValor.ValorTotal_ComIva != 0 && (i.RNValor.FK_Folio == 0 || i.RNValor.FK_ClassificacaoEconomica == 0));
    if (semClassif != null) return "A linha " + (semClassif.RNValor.Nome_Produto ?? "").Trim() + " não tem fólio ou rubrica: complete-a no ecrã.";
    // The report month is read from the DAL date string and rejected if the school has that month
    // blocked for the year.
    var mesRn = UtilService.CDateMinha(dto.Data_Relacao);
    if (new UtilService().GetListaMesesBloqueado(_ctx.IdEscola, _ctx.Ano).Contains(mesRn.Month)) return "O mês da RN nº " + dto.Numero_Relacao + " está bloqueado.";
    return "";
  }

  // O resumo de uma RN, com o estado e a situação resolvidos
  public RNResumo Resumo(DTORelacaoNecessidades dto, List<LinhasContratoValoresRN> linhas) {
    // Each stored line goes through ParaLinha, so Estado and Total use the same converted lines
    // that are returned.
    var dominio = linhas.Select(i => ParaLinha(i.RNValor)).ToList();
    return new RNResumo {
      IdRN = dto.PK_RelacaoNecessidades, Numero = dto.Numero_Relacao,
      Data = DataVoz(dto.Data_Relacao), Requisitante = (dto.Nome_Requisitante ?? "").Trim(),
      Estado = RegrasRN.Codigo(RegrasRN.EstadoDe(dominio)),
      NumeroCabimento = dto.NumeroCabimento,
      DataCabimento = DataVoz(dto.Data_Cabimento), DataAutorizacao = DataVoz(dto.Data_Autorizacao),
      Total = UtilService.Arredonda(dominio.Sum(x => x.Total), 2),
      Linhas = dominio, ForaDaVoz = ForaDaVoz(dto, linhas)
    };
  }

  // ---------------------------------------------------------------- helpers
  public string Texto(DTOClassificacaoEconomica c)
    => RubricaVoz.Texto(c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, _ctx.Ano, c.Classif_Descricao);

  // Datas: a data como a devolve o DAL, dita pela Voz
  public static string DataVoz(string dataDoDal) { return string.IsNullOrWhiteSpace(dataDoDal) ? "" : RegrasRN.DataVoz(UtilService.CDateMinha(dataDoDal)); }

  /// <summary>
  /// Products of a supplier are fetched once, with active rubricas for the year, and then reused by
  /// Produtos and Resolver.
  /// </summary>
  List<DTOProduto> ProdutosDoFornecedor(int idFornecedor) {
    List<DTOProduto> lista;
    if (!_produtos.TryGetValue(idFornecedor, out lista)) {
      // Sem código interno: a linha tem de poder ir ao orçamento como está
      lista = (new ProdutoService().GetListaProdutosDoFornecedor_ComClassifEconAtivas(_ctx.IdEscola, idFornecedor, _ctx.Ano) ?? new List<DTOProduto>()).Where(x => string.IsNullOrWhiteSpace(x._CodigoInternoEscola)).ToList();
      _produtos[idFornecedor] = lista;
    }
    return lista;
  }

  List<DTORelacaoProdutoClassEc> ClassifDoProduto(int idProduto) {
    List<DTORelacaoProdutoClassEc> lista;
    if (!_classifProduto.TryGetValue(idProduto, out lista)) {
      // Before 2023 every link is kept; from 2023 on, links flagged ClassifAA are dropped.
      lista = (new ProdutoService().GetClEcProduto(idProduto, _ctx.Ano) ?? new List<DTORelacaoProdutoClassEc>()).Where(c => _ctx.Ano < 2023 || !c.ClassifAA).ToList();
      _classifProduto[idProduto] = lista;
    }
    return lista;
  }

  List<DTOClassificacaoEconomica> ClassifDoFolio(int idFolio) {
    List<DTOClassificacaoEconomica> lista;
    // The fólio's rubricas are cached by fólio id, and the same cache serves ParaDto's check.
    if (!_classifFolio.TryGetValue(idFolio, out lista)) { lista = new ClassificacaoEconomicaService().GetClassificacoesEconomicasDoFolio(_ctx.IdEscola, idFolio, _ctx.Ano) ?? new List<DTOClassificacaoEconomica>(); _classifFolio[idFolio] = lista; }
    return lista;
  }

  List<DTOClassificacaoEconomica> RubricasDoProdutoNoFolio(int idProduto, int idFolio) {
    // Set of the product's rubrica ids, used to filter the fólio's rubricas while keeping the
    // fólio's order.
    var doProduto = new HashSet<int>(ClassifDoProduto(idProduto).Select(c => c.FK_Classificacao_Economica));
    return ClassifDoFolio(idFolio).Where(c => doProduto.Contains(c.PK_ClassificacaoEconomica)).ToList();
  }

  double TaxaIva(int idIva) {
    if (_taxas == null) _taxas = new IvaService().GetDicionarioIvaValores() ?? new Dictionary<int, double>();
    // An unknown IVA id gives rate 0.
    double v; return _taxas.TryGetValue(idIva, out v) ? v : 0;
  }

  // A última classificação do produto noutra RN: preenche o fólio e a rubrica sozinho. Só sugestão: não grava uma linha
  // Só se ainda existe e é válida.
  void Sugestao(int idProduto, out DTOFolio folio, out DTOClassificacaoEconomica classif) {
    // Both outputs are either set together or null together: a fólio with no valid rubrica is
    // dropped.
    folio = null; classif = null;
    int idFolio, idClassif;
    Historico(idProduto, out idFolio, out idClassif);
    // A product with no history, or history with fólio 0, gives no suggestion.
    if (idFolio <= 0) return;
    folio = Folios().FirstOrDefault(f => f.PK_Folio == idFolio);
    if (folio == null) return;
    // The historical rubrica must still be in the current intersection; a stored rubrica id of 0
    // never matches.
    classif = RubricasDoProdutoNoFolio(idProduto, folio.PK_Folio).FirstOrDefault(c => c.PK_ClassificacaoEconomica == idClassif);
    if (classif == null) folio = null;
  }

  void Historico(int idProduto, out int idFolio, out int idClassificacao) {
    idFolio = 0; idClassificacao = 0;
    // Most recent line by descending line key for this school, year and product, skipping lines
    // with no fólio.
    var ds = DALContab.DB.Select("TOP 1 " + M_RelacaoNecessidadesValores.Columns.FK_Folio + " AS IdFolio", M_RelacaoNecessidadesValores.Columns.FK_ClassificacaoEconomica + " AS IdClassif")
      .From(M_RelacaoNecessidadesValores.Schema)
      .InnerJoin(M_RelacaoNecessidades.PK_RelacaoNecessidadesColumn, M_RelacaoNecessidadesValores.FK_RelacaoNecessidadesColumn)
      .Where(M_RelacaoNecessidades.Columns.AnoEconomico).IsEqualTo(_ctx.Ano)
      .And(M_RelacaoNecessidades.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
      .And(M_RelacaoNecessidadesValores.Columns.FK_Produto).IsEqualTo(idProduto)
      .And(M_RelacaoNecessidadesValores.Columns.FK_Folio).IsGreaterThan(0)
      .OrderDesc(M_RelacaoNecessidadesValores.Columns.PK_RelacaoNecessidadesValor)
      .ExecuteDataSet();
    // No row leaves both ids at 0.
    if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
    var row = ds.Tables[0].Rows[0];
    // Database nulls become 0.
    idFolio = row["IdFolio"] == DBNull.Value ? 0 : Convert.ToInt32(row["IdFolio"], CultureInfo.InvariantCulture);
    idClassificacao = row["IdClassif"] == DBNull.Value ? 0 : Convert.ToInt32(row["IdClassif"], CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// At most five rubrica texts; a longer list ends with ", …", e.g. seven rubricas show five
  /// followed by ", …".
  /// </summary>
  string Lista(List<DTOClassificacaoEconomica> l) { return string.Join(", ", l.Take(5).Select(Texto)) + (l.Count > 5 ? ", …" : ""); }
}
}
