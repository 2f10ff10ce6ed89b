/*
 * Gathers the lookup data that the compromisso and requisição forms need by calling service
 * classes with the school and year held in the ContextoOperacao. Suppliers, combo folios, IVA
 * rates, blocked months per civil year and RNs per supplier are read on first use and kept in
 * instance fields for the object's lifetime. The other lookups call the services every time.
 * Several lookups turn a null service result into an empty list, an empty string, zero or the
 * SemData placeholder. The static ParaRN and ParaLinha convert necessity DTOs into
 * RNParaRequisicao and LinhaRNRequisicao records.
 */
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Leitura do catálogo para o formulário do compromisso e da requisição. Os fornecedores, os
    /// folios, as taxas de IVA, os meses bloqueados e as RNs de cada fornecedor são lidos uma vez e
    /// guardados; o que a leitura não devolve fica vazio.
    /// </summary>
    public class CatalogoCompromissos
    {
        /// <summary>
        /// A pt-PT culture comparison. Combined with IgnoreNonSpace below, it finds "jose" inside
        /// "José".
        /// </summary>
        private static readonly CompareInfo Comparacao = new CultureInfo("pt-PT").CompareInfo;
        /// <summary>
        /// Case-insensitive pt-PT ordering (the true argument), used to sort supplier names.
        /// </summary>
        private static readonly StringComparer OrdemPt = StringComparer.Create(new CultureInfo("pt-PT"), true);
        /// <summary>
        /// Placeholder for an absent or unreadable date. DataCompromissoPorDefeito recognises it
        /// and falls back to today.
        /// </summary>
        private static readonly DateTime SemData = new DateTime(1900, 1, 1);
        private readonly ContextoOperacao _ctx;
        /// <summary>
        /// These three fields are null until their first read and are never refreshed once set.
        /// </summary>
        private List<DTOFornecedor> _fornecedores;
        private List<int> _foliosCombo;
        private Dictionary<int, double> _taxas;
        // Os meses bloqueados, guardados por ano civil.
        private readonly Dictionary<int, List<int>> _bloqueadosPorAno = new Dictionary<int, List<int>>();
        // As RNs para requisição, guardadas por fornecedor.
        private readonly Dictionary<int, List<RNParaRequisicao>> _rns = new Dictionary<int, List<RNParaRequisicao>>();

        public CatalogoCompromissos(ContextoOperacao ctx)
        {
            _ctx = ctx;
        }

        /// <summary>
        /// Os fornecedores ativos cujo nome contém o texto, sem distinguir maiúsculas nem acentos,
        /// por ordem do nome, até dez.
        /// </summary>
        public List<FornecedorRN> Fornecedores(string texto)
        {
            // Empty or blank text matches every active supplier. Filtering happens before ordering
            // and the limit, so the result is the first ten matches in alphabetical order.
            string t = (texto ?? "").Trim();
            return FornecedoresAtivos()
                .Where(f => t == "" || Comparacao.IndexOf(f.Nome_Fornecedor ?? "", t, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
                .Select(f => new FornecedorRN { IdFornecedor = f.PK_Fornecedor, Nome = (f.Nome_Fornecedor ?? "").Trim() })
                .OrderBy(f => f.Nome, OrdemPt)
                .Take(10)
                .ToList();
        }

        public DTOFornecedor Fornecedor(int idFornecedor)
        {
            return FornecedoresAtivos().FirstOrDefault(f => f.PK_Fornecedor == idFornecedor);
        }

        /// <summary>
        /// O NIF do fornecedor no compromisso, ou vazio quando não o tem.
        /// </summary>
        public string Nif(int idFornecedor)
        {
            return new FornecedorService().GetNifFornecedorDoCompromisso(idFornecedor, 0, 0) ?? "";
        }

        /// <summary>
        /// O aviso da primeira certidão caducada do fornecedor, a das Finanças antes da da Segurança
        /// Social; vazio quando ambas são válidas.
        /// </summary>
        public List<string> AvisosCertidoes(int idFornecedor)
        {
            // Returns at most one warning. The Segurança Social certificate is checked only when
            // the Finanças certificate is valid.
            FornecedorService servico = new FornecedorService();
            if (!servico.CheckCertidaoFinancasValida(idFornecedor))
            {
                return new List<string> { "Este Fornecedor tem a Certidão das Finanças caducada" };
            }
            if (!servico.CheckCertidaoSSValida(idFornecedor))
            {
                return new List<string> { "Este Fornecedor tem a Certidão da Segurança Social caducada" };
            }
            return new List<string>();
        }

        /// <summary>
        /// O número do compromisso "fixo" do fornecedor, ou zero quando não há.
        /// </summary>
        public int NumeroFixo(int idFornecedor)
        {
            DTOfornecedorCabimentoComp ligacao = new FornecedorService().GetNumCabimentoCompromisso(idFornecedor, false);
            // Also returns zero when the link has a non-positive key or number, not only when
            // nothing comes back.
            if (ligacao == null || ligacao.PK_FornecedorCabComp <= 0 || ligacao.NumComp <= 0)
            {
                return 0;
            }
            return ligacao.NumComp;
        }

        /// <summary>
        /// As RNs do fornecedor que servem para a requisição, filtradas pelas fontes excluídas e
        /// pelos folios da combo (<see cref="EscolhaLinhasCompromisso.QueServem"/>), guardadas por
        /// fornecedor.
        /// </summary>
        public List<RNParaRequisicao> RNsParaRequisicao(int idFornecedor)
        {
            List<RNParaRequisicao> lidas;
            // Cached per supplier, including an empty result. Later calls for the same supplier
            // return the same list instance without reading again.
            if (_rns.TryGetValue(idFornecedor, out lidas))
            {
                return lidas;
            }
            // Each service entry pairs an RN with its lines. A null dictionary becomes empty, each
            // pair is converted with ParaRN, and then QueServem filters the result by the excluded
            // sources and the combo folios. Those two calls may trigger their own first reads.
            lidas = EscolhaLinhasCompromisso.QueServem(
                (new RelacaoNecessidadesService().GetRelacaoNecessidadesParaRequisicoes(_ctx.IdEscola, _ctx.Ano, idFornecedor, "") ?? new Dictionary<DTORelacaoNecessidades, List<DTORelacaoNecessidadesValor>>())
                    .Select(d => ParaRN(d.Key, d.Value, _ctx.Ano)).ToList(),
                FFsExcluidas(), FoliosDaCombo());
            _rns[idFornecedor] = lidas;
            return lidas;
        }

        /// <summary>
        /// Os códigos dos folios ativos que a combo do formulário mostra, lidos uma vez.
        /// </summary>
        public List<int> FoliosDaCombo()
        {
            if (_foliosCombo == null)
            {
                // Only folios flagged Ativo count, and only their keys are kept. A null result is
                // cached as an empty list.
                _foliosCombo = (new FolioService().GetFoliosSemAse(_ctx.IdEscola, _ctx.Ano, true) ?? new List<DTOFolio>()).Where(f => f.Ativo).Select(f => f.PK_Folio).ToList();
            }
            return _foliosCombo;
        }

        /// <summary>
        /// As fontes de financiamento excluídas: as do ano pelos códigos do <b>FFService</b> e a
        /// <b>242019</b>; as que faltam no ano ficam de fora.
        /// </summary>
        public List<string> FFsExcluidas()
        {
            int ano = _ctx.Ano;
            // Built fresh on each call. Any code the service returns blank for the year is
            // dropped, and the rest are trimmed; the fixed code is always included.
            IEnumerable<string> ffs = new List<string>
            {
                FFService.GetFF_119(ano, ""),
                FFService.GetFF_123(ano, "019"),
                FFService.GetFF_129(ano, "019"),
                "242019",
                FFService.GetFF_243(ano, "019"),
                FFService.GetFF_288(ano, "019"),
                FFService.GetFF_121(ano, "019"),
                FFService.GetFF_113(ano, "")
            }.Where(f => !string.IsNullOrWhiteSpace(f));
            return ffs.Select(f => f.Trim()).ToList();
        }

        /// <summary>
        /// A taxa do IVA do artigo, pelo IVA do produto e pelo dicionário de valores de IVA (lido
        /// uma vez). Zero quando o valor não existe.
        /// </summary>
        public double TaxaIvaDoProduto(int idProduto, out int idIva)
        {
            IvaService servico = new IvaService();
            // The IVA id is looked up on every call and returned through idIva even when its rate
            // is missing. Only the rate table is cached, and an id that is absent from it gives a
            // rate of 0.
            idIva = servico.GetPKIva_PeloPKProduto(idProduto);
            if (_taxas == null)
            {
                _taxas = servico.GetDicionarioIvaValores() ?? new Dictionary<int, double>();
            }
            double valor;
            return _taxas.TryGetValue(idIva, out valor) ? valor : 0;
        }

        /// <summary>
        /// O número de cabimento da linha do artigo na RN.
        /// </summary>
        public int NumeroCabimento(int idLinhaRN)
        {
            return new RelacaoNecessidadesService().GetNumeroCabimentoPorLinhaProduto(idLinhaRN);
        }

        /// <summary>
        /// A quantidade da linha do artigo na RN.
        /// </summary>
        public double QuantidadeDaLinha(int idLinhaRN)
        {
            return new M_RelacaoNecessidadesValores(idLinhaRN).Quantidade;
        }

        /// <summary>
        /// As observações distintas e não vazias das linhas da RN, uma por linha de texto.
        /// </summary>
        public string Observacoes(IEnumerable<int> idsLinhas)
        {
            RelacaoNecessidadesService servico = new RelacaoNecessidadesService();
            // Each line id makes its own service call. Blank observations are dropped, and repeats
            // are removed using ordinary case-sensitive string equality, so texts that differ only
            // in spacing are kept apart.
            List<string> observacoes = idsLinhas.Select(id => servico.GetObservacoesPorLinhaProduto(id) ?? "")
                .Where(o => !string.IsNullOrWhiteSpace(o)).Distinct().ToList();
            // Joined with CRLF, so an empty input gives an empty string.
            return string.Join("\r\n", observacoes);
        }

        /// <summary>
        /// O último número de compromisso da escola e a sua data de emissão.
        /// </summary>
        public int UltimoCompromisso(out DateTime data)
        {
            DTOEncargo ultimo = new EncargosService().GetUltimoNumeroData_Compromisso(_ctx.IdEscola, _ctx.Ano, false);
            // A blank or unparsable date comes back as SemData instead of throwing.
            data = LerDataDoDal(ultimo.Data_Compromisso);
            return ultimo.Numero_Compromisso;
        }

        /// <summary>
        /// A data que o formulário do compromisso sugere, pelas regras do
        /// <see cref="RegrasCompromisso"/> com os meses bloqueados do ano da última data (ou de hoje,
        /// quando não há).
        /// </summary>
        public DateTime DataCompromissoPorDefeito(DateTime dataUltimo)
        {
            // The blocked months are taken for the year of the last compromisso date, or for
            // today's year when that date is SemData. The callback lets the rules ask the service
            // for the last date in a month that is not blocked.
            DateTime referencia = dataUltimo.Date == SemData ? DateTime.Today : dataUltimo.Date;
            return RegrasCompromisso.DataCompromissoPorDefeito(dataUltimo, DateTime.Today, MesesBloqueados(referencia.Year),
                d => new EncargosService().GetUltimDataCompromissoMesNaoBloqueado(_ctx.IdEscola, _ctx.Ano, d, false));
        }

        /// <summary>
        /// A data da última requisição do ano.
        /// </summary>
        public DateTime UltimaDataRequisicao()
        {
            // Taking .Date drops any time part, so comparisons are made by day.
            return new EncargosService().GetUltimaDataRequisicao(_ctx.Ano, false).Date;
        }

        /// <summary>
        /// O último número de requisição do ano.
        /// </summary>
        public int UltimoNumeroRequisicao()
        {
            return new EncargosService().GetUltimoNumeroRequisicao(_ctx.Ano);
        }

        /// <summary>
        /// Se já existe uma requisição com este número no ano.
        /// </summary>
        public bool RequisicaoJaExiste(int numero)
        {
            return new EncargosService().CheckNumeroRequisicaoJaExiste(_ctx.Ano, numero);
        }

        /// <summary>
        /// Se o compromisso deste número já pertence a outro fornecedor.
        /// </summary>
        public bool MesmoNumeroOutroFornecedor(int numero, int idFornecedor)
        {
            return new EncargosService().CheckMesmoCompromissoFornecDiferente(_ctx.IdEscola, _ctx.Ano, numero, idFornecedor);
        }

        /// <summary>
        /// Os meses bloqueados do ano (<see cref="MesesBloqueados(int)"/>).
        /// </summary>
        public List<int> MesesBloqueados()
        {
            // Treats the operation year as the civil year.
            return MesesBloqueados(_ctx.Ano);
        }

        /// <summary>
        /// Os meses bloqueados de um ano civil, guardados entre leituras; vazio quando a leitura não
        /// devolve nada.
        /// </summary>
        public List<int> MesesBloqueados(int anoCivil)
        {
            List<int> meses;
            // A null read is stored as an empty list, so a year with no blocked months is not read
            // again either.
            if (!_bloqueadosPorAno.TryGetValue(anoCivil, out meses))
            {
                meses = new UtilService().GetListaMesesBloqueado(_ctx.IdEscola, anoCivil) ?? new List<int>();
                _bloqueadosPorAno[anoCivil] = meses;
            }
            return meses;
        }

        /// <summary>
        /// A mensagem do aviso quando a data da requisição é inválida, ou <b>null</b> quando passa
        /// numa das duas verificações.
        /// </summary>
        public string DataRequisicaoInvalida(int numeroRequisicao, DateTime data)
        {
            // Both checks receive the date in the text form produced by RegrasRN.DataEcra. Passing
            // the first check returns null here.
            string dataEcra = RegrasRN.DataEcra(data);
            if (new EncargosService().CheckDataRequisicaoValida(_ctx.IdEscola, _ctx.Ano, numeroRequisicao, dataEcra))
            {
                return null;
            }
            // This second check runs only when the first one fails. If it returns a message, that
            // message is wrapped by RegrasCompromisso.DataRequisicaoDiferente; otherwise the fixed
            // last-requisição message is returned.
            Tuple<bool, string> ultima = new EncargosServiceNew().checkDataRequisicaoValida_MesBloq(_ctx.IdEscola, _ctx.Ano, 0, numeroRequisicao, dataEcra);
            if (ultima.Item1)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(ultima.Item2))
            {
                return RegrasCompromisso.DataRequisicaoDiferente(ultima.Item2);
            }
            return "A Data da Requisição não pode ser inferior á data da ultima Requisição";
        }

        public static RNParaRequisicao ParaRN(DTORelacaoNecessidades rn, List<DTORelacaoNecessidadesValor> linhas, int ano)
        {
            RNParaRequisicao escolhida = new RNParaRequisicao
            {
                IdRN = rn.PK_RelacaoNecessidades,
                Numero = rn.Numero_Relacao,
                Data = CatalogoRN.DataVoz(rn.Data_Relacao),
                Requisitante = (rn.Nome_Requisitante ?? "").Trim(),
                Medida = rn.Medida,
                IdRNAse = rn.FK_RelacaoNecessidadesSASE
            };
            HashSet<int> ids = new HashSet<int>();
            foreach (DTORelacaoNecessidadesValor valor in linhas ?? new List<DTORelacaoNecessidadesValor>())
            {
                if (ids.Add(valor.PK_RelacaoNecessidadesValor))
                {
                    LinhaRNRequisicao linha = ParaLinha(valor, ano);
                    linha.Linha = escolhida.Linhas.Count + 1;
                    escolhida.Linhas.Add(linha);
                }
            }
            return escolhida;
        }

        public static LinhaRNRequisicao ParaLinha(DTORelacaoNecessidadesValor v, int ano)
        {
            int folio;
            // A blank or non-numeric Tipo_Folio leaves folio at 0, since TryParse sets 0 on
            // failure. IdFolio keeps the foreign key separately.
            int.TryParse((v.Tipo_Folio ?? "").Trim(), out folio);
            string classificacao = (v.Nome_ClassificacaoEconomica ?? "").Trim();
            // ValorSemIva is computed here as quantity times unit price, e.g. 4 × 2.5 = 10, while
            // ValorCabimentado comes from the stored total with IVA. The classification is trimmed
            // before Rubrica is built, but the alínea values are passed as they are.
            return new LinhaRNRequisicao
            {
                IdLinhaRN = v.PK_RelacaoNecessidadesValor,
                IdProduto = v.FK_Produto,
                Produto = (v.Nome_Produto ?? "").Trim(),
                Quantidade = v.Quantidade_Necessaria,
                PrecoUnitario = v.Valor_Unitario,
                ValorSemIva = UtilService.Arredonda(v.Quantidade_Necessaria * v.Valor_Unitario, 2),
                ValorCabimentado = UtilService.Arredonda(v.ValorTotal_ComIva, 2),
                IdFolio = v.FK_Folio,
                Folio = folio,
                FF = (v.Nome_FonteFinanciamento ?? "").Trim(),
                IdClassificacao = v.FK_ClassificacaoEconomica,
                Classificacao = classificacao,
                Alinea = v._AlineaClassifEcon ?? "",
                SubAlinea = v._SubAlineaClassifEcon ?? "",
                Rubrica = RubricaVoz.Texto(classificacao, v._AlineaClassifEcon, v._SubAlineaClassifEcon, ano, ""),
                Economato = v.Economato
            };
        }

        private List<DTOFornecedor> FornecedoresAtivos()
        {
            if (_fornecedores == null)
            {
                // Keeps only suppliers flagged active whose Codigo_Interno is zero or more. A null
                // list becomes an empty list, which is cached.
                _fornecedores = (new FornecedorService().GetListaFornecedores(_ctx.IdEscola, true) ?? new List<DTOFornecedor>())
                    .Where(f => f.Fornecedor_Activo && f.Codigo_Interno >= 0).ToList();
            }
            return _fornecedores;
        }

        private static DateTime LerDataDoDal(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                return SemData;
            }
            // Any exception from the parser, not just a format error, gives SemData.
            try
            {
                return UtilService.CDateMinha(texto).Date;
            }
            catch (Exception)
            {
                return SemData;
            }
        }
    }
}
