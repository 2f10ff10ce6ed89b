/*
 * Turns one spoken purchase request into a RegistoSimplificadoVoz and adds a numbered message to
 * the shared error list for each field it cannot settle. Resolver runs the steps in order: the
 * value and description checks, then the folio, then the budget line inside that folio, then the
 * requester. When the folio is missing, the budget line is never tried and gets no message of its
 * own. Folios, requesters, school products, the zero VAT key and the latest needs-list number are
 * loaded once per instance and kept, and budget lines are cached per folio id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// O catálogo que o motor simplificado consulta: fólios ativos cuja fonte de
    /// financiamento serve, e rubricas de aquisição de AA só até ao ano 2022.
    /// </summary>
    public class CatalogoSimplificado
    {
        private readonly ContextoOperacao _ctx;
        /// <summary>
        /// Used here only for the funding sources that Folios drops.
        /// </summary>
        private readonly CatalogoCompromissos _compromissos;

        /// <summary>
        /// These fields stay null until their first use; once loaded, they are reused for the life
        /// of the instance.
        /// </summary>
        private List<DTOFolio> _folios;
        private List<DTORequisitante> _requisitantes;
        private IDictionary<int, string> _produtos;
        private int? _idIvaZero;
        private int? _ultimaRelacao;
        /// <summary>
        /// Keyed by folio primary key, it holds the already year-filtered budget lines, empty lists
        /// included.
        /// </summary>
        private readonly Dictionary<int, List<DTOClassificacaoEconomica>> _classifFolio = new Dictionary<int, List<DTOClassificacaoEconomica>>();

        public CatalogoSimplificado(ContextoOperacao ctx)
        {
            _ctx = ctx;
            _compromissos = new CatalogoCompromissos(ctx);
        }

        /// <summary>Produtos da escola que já estão no catálogo, para reconhecer o que se diz pelo nome.</summary>
        public IDictionary<int, string> ProdutosEscola()
        {
            if (_produtos == null)
            {
                var svc = new ContabilidadeDAL.DAL.ProdutoService();
                // A null result becomes an empty dictionary, so the cache is set and the service
                // is not asked again.
                _produtos = svc.GetListaProdutos_CodigoEscola(_ctx.IdEscola) ?? new Dictionary<int, string>();
            }
            return _produtos;
        }

        /// <summary>
        /// O cabimento de compromisso fixo do fornecedor. 0 se não tiver.
        /// </summary>
        public int NumeroCabimentoFixo(int idFornecedor)
        {
            var svc = new ContabilidadeDAL.DAL.FornecedorService();
            var cab = svc.GetNumCabimentoCompromisso(idFornecedor, false);
            // Gives 0 when there is no record or when either the record key or the number is not
            // positive; a record with NumCab 0 also gives 0.
            if (cab == null || cab.PK_FornecedorCabComp <= 0 || cab.NumCab <= 0) return 0;
            return cab.NumCab;
        }

        /// <summary>
        /// Orçamento e cabimento disponíveis para o fólio e a rubrica, no ano e escola,
        /// segundo a última relação de necessidades.
        /// </summary>
        public Tuple<double, double> OrcamentoECabimento(int idFolio, int idClassificacao)
        {
            var rel = new ContabilidadeDAL.DAL.RelacaoNecessidadesService();
            // The latest relation number for the context year is read only on the first call, and
            // later calls reuse it.
            if (_ultimaRelacao == null) _ultimaRelacao = rel.GetUltimoNumeroRelacao(_ctx.Ano);
            return rel.GetValorCabimentoFolioDisponivel(_ctx.IdEscola, _ctx.Ano, idFolio,
                idClassificacao, _ultimaRelacao.Value, _ctx.TemAse);
        }

        /// <summary>O IVA de 0%.</summary>
        public int IdIvaZero()
        {
            if (_idIvaZero == null)
            {
                var svc = new ContabilidadeDAL.DAL.IvaService();
                _idIvaZero = svc.GetPKIva_ValorZero();
            }
            return _idIvaZero.Value;
        }

        /// <summary>
        /// Resolve o que faltou num registo: o fólio é obrigatório; a rubrica resolve-se
        /// pelo texto dentro do fólio quando o fólio é inequívoco. Em dúvida, pergunta-se
        /// o que pode ser.
        /// </summary>
        public RegistoSimplificadoVoz Resolver(int n, PedidoRegistoSimplificado p, List<string> erros)
        {
            // The value is converted once, so validation and the record use the same number.
            double valor = RegrasSimplificado.ValorDoEcra(p.Valor);
            var r = new RegistoSimplificadoVoz { Registo = n, Valor = valor, Rubrica = "", Requisitante = "" };
            // Validation messages do not stop resolution, so every problem in the record is
            // reported together.
            erros.AddRange(RegrasSimplificado.ValidarRegisto(n, p.Descricao, valor));

            string saneada;
            // The description is always replaced by the sanitised text, whether or not a product
            // matched.
            r.IdProdutoExistente = RegrasSimplificado.ProdutoExistente(p.Descricao, ProdutosEscola(), out saneada);
            r.Descricao = saneada;

            DTOFolio folio = ResolverFolio(n, p, erros);
            if (folio != null)
            {
                r.IdFolio = folio.PK_Folio;
                r.Folio = folio.Tipo_Folio;

                DTOClassificacaoEconomica rubrica = ResolverRubrica(n, p, folio, erros);
                if (rubrica != null)
                {
                    r.IdClassificacao = rubrica.PK_ClassificacaoEconomica;
                    r.Rubrica = Texto(rubrica);
                }
            }

            // The requester is resolved whether or not the folio and budget line were found.
            ResolverRequisitante(n, p, r, erros);
            return r;
        }

        private DTOFolio ResolverFolio(int n, PedidoRegistoSimplificado p, List<string> erros)
        {
            var folios = Folios();
            // An explicit id takes precedence over the spoken folio number, and values that are
            // not positive count as absent. For example, IdFolio 0 with Folio 7 looks up
            // Tipo_Folio 7.
            if (p.IdFolio.HasValue && p.IdFolio.Value > 0)
            {
                var f = folios.FirstOrDefault(x => x.PK_Folio == p.IdFolio.Value);
                // Only the filtered list is searched, so an inactive or excluded folio fails in
                // the same way as a nonexistent one.
                if (f == null) erros.Add("Registo " + n + ": o fólio indicado já não serve (não existe, está inativo ou é de outra medida).");
                return f;
            }
            if (p.Folio.HasValue && p.Folio.Value > 0)
            {
                var f = folios.FirstOrDefault(x => x.Tipo_Folio == p.Folio.Value);
                if (f == null) erros.Add("Registo " + n + ": o fólio " + p.Folio.Value + " não serve (não existe, está inativo ou é de outra medida).");
                return f;
            }
            erros.Add("Registo " + n + ": indique o fólio.");
            return null;
        }

        private DTOClassificacaoEconomica ResolverRubrica(int n, PedidoRegistoSimplificado p, DTOFolio folio, List<string> erros)
        {
            var rubricas = RubricasDoFolio(folio.PK_Folio);
            // This is checked before the id, so an empty folio reports that and not an invalid
            // budget line.
            if (rubricas.Count == 0)
            {
                erros.Add("Registo " + n + ": o fólio " + folio.Tipo_Folio + " não tem rubricas.");
                return null;
            }
            if (p.IdClassificacao.HasValue && p.IdClassificacao.Value > 0)
            {
                var r = rubricas.FirstOrDefault(x => x.PK_ClassificacaoEconomica == p.IdClassificacao.Value);
                if (r == null) erros.Add("Registo " + n + ": a rubrica já não serve no fólio " + folio.Tipo_Folio + ". Pode ser: " + Lista(rubricas) + ".");
                return r;
            }
            if (!string.IsNullOrWhiteSpace(p.Rubrica))
            {
                var casam = RubricaVoz.Filtrar(rubricas, p.Rubrica, Texto);
                // If exactly one text match is found, it is taken. With none, all budget lines are
                // offered. With several, only the matches are offered, with a question.
                if (casam.Count == 1) return casam[0];
                if (casam.Count == 0) erros.Add("Registo " + n + ": a rubrica " + p.Rubrica.Trim() + " não serve no fólio " + folio.Tipo_Folio + ". Pode ser: " + Lista(rubricas) + ".");
                else erros.Add("Registo " + n + ": no fólio " + folio.Tipo_Folio + " a rubrica pode ser: " + Lista(casam) + ". Qual delas?");
                return null;
            }
            // With neither an id nor any text, a folio that has a single budget line gets it
            // automatically.
            if (rubricas.Count == 1) return rubricas[0];
            erros.Add("Registo " + n + ": indique a rubrica do fólio " + folio.Tipo_Folio + ": " + Lista(rubricas) + ".");
            return null;
        }

        private void ResolverRequisitante(int n, PedidoRegistoSimplificado p, RegistoSimplificadoVoz r, List<string> erros)
        {
            var requisitantes = Requisitantes();
            // A null id becomes 0. The prefix and the not-found message are passed in so that the
            // messages carry the record number.
            var req = RequisitantesVoz.Resolver(requisitantes, p.IdRequisitante ?? 0, p.Requisitante, null,
                "Registo " + n + ": ", "Registo " + n + ": o requisitante não existe. Pode ser:", erros);
            // Without a match, IdRequisitante stays unset and Requisitante keeps the empty string
            // from Resolver.
            if (req == null) return;
            r.IdRequisitante = req.PK_Requisitante;
            r.Requisitante = (req.Nome_Requisitante ?? "").Trim();
        }

        private List<DTOFolio> Folios()
        {
            if (_folios == null)
            {
                // Fora as FFs que o pedido não serve.
                var excluidas = _compromissos.FFsExcluidas();
                var svc = new ContabilidadeDAL.DAL.FolioService();
                // A null result counts as empty. Only active folios whose funding-source
                // description passes FFServe against the excluded list are kept.
                _folios = (svc.GetFoliosSemAse(_ctx.IdEscola, _ctx.Ano, false) ?? new List<DTOFolio>())
                    .Where(f => f.Ativo && EscolhaLinhasCompromisso.FFServe(f.Descricao_FonteFinanciamento, excluidas))
                    .ToList();
            }
            return _folios;
        }

        private List<DTOClassificacaoEconomica> RubricasDoFolio(int idFolio)
        {
            List<DTOClassificacaoEconomica> cached;
            // Empty lists are cached too, so a folio with no budget lines is not queried again.
            if (_classifFolio.TryGetValue(idFolio, out cached)) return cached;
            var svc = new ContabilidadeDAL.DAL.ClassificacaoEconomicaService();
            var lista = (svc.GetClassificacoesEconomicasDoFolio(_ctx.IdEscola, idFolio, _ctx.Ano)
                         ?? new List<DTOClassificacaoEconomica>())
                // rubricas de aquisição de AA só até 2022
                .Where(c => _ctx.Ano < 2023 || !c.ClassifAA)
                .ToList();
            _classifFolio[idFolio] = lista;
            return lista;
        }

        private List<DTORequisitante> Requisitantes()
        {
            if (_requisitantes == null) _requisitantes = RequisitantesVoz.Ativos(_ctx.IdEscola);
            return _requisitantes;
        }

        private string Texto(DTOClassificacaoEconomica c)
        {
            // The same text is used for display and for voice matching in Filtrar, so both agree.
            return RubricaVoz.Texto(c.Classificacao_Economica, c.Classif_Alinea, c.Classif_SubAlinea, _ctx.Ano, c.Classif_Descricao);
        }

        private string Lista(List<DTOClassificacaoEconomica> l)
        {
            // Spoken lists are capped at five. With 7 budget lines, the first five are joined and
            // ", …" is appended; with exactly 5, no ellipsis is added.
            return string.Join(", ", l.Take(5).Select(c => Texto(c))) + (l.Count > 5 ? ", …" : "");
        }
    }
}
