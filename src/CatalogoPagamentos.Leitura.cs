/*
 * Turns a DTOEncargo into an EstadoPagamentoVoz and builds the list of compromissos awaiting
 * payment authorisation, with text filtering and paging for the voice reply. In full mode, used by
 * Estado for one record, EstadoDe also asks EncargosService about the cash sheet and reads typed
 * dates and payment details from M_Encargo. In light mode, used for lists, it decides from the DTO
 * alone. PorAutorizar feeds Pagina, which filters, sorts and cuts a page that ParaItem reduces to
 * the spoken fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade {

	public partial class CatalogoPagamentos {
		/// <summary>
		/// Os estados comuns ao RDF e ao compromisso, lidos de um único registo.
		/// O completo (o padrão) também confirma o pagamento na folha do cofre e lê as datas do registo;
		/// o leve (listas) decide só a partir do que o compromisso traz.
		/// </summary>
		public EstadoPagamentoVoz Estado(DTOEncargo e) {
			return EstadoDe(e, true);
		}

		private EstadoPagamentoVoz EstadoDe(DTOEncargo e, bool completo) {
			EncargosService svc = new EncargosService();
			int idCompromisso = e.PK_Encargo;
			// Paid when the record points to a cash sheet, or when both the payment and
			// authorisation date texts are longer than four characters, or, in full mode only,
			// when EncargosService finds it paid on a cash sheet; that call runs only if the first
			// two tests fail.
			bool pago = e.FK_FolhaCofre != 0
				|| ((e.Data_Pagamento ?? "").Trim().Length > 4 && (e.Data_AutorizacaoPag ?? "").Trim().Length > 4)
				|| (completo && svc.CheckCompromissoPagoFolhaCofre(e.PK_Encargo));
			// Transitional when the budget-closing service returns a key greater than 0 for this
			// compromisso.
			bool transicao = new EncerramentoOrcamentalService().GetIdCompromissoTransitar(idCompromisso, false) > 0;
			// The base test runs first and, when it is true, the service check is not called.
			bool anulado = CatalogoRDF.AnuladoNaBase(e)
				|| svc.checkCompromissoAnulado(_ctx.Ano, idCompromisso, e.FKEncargoSASE, e.Numero_RDF,
					e.Numero_Requisicao, e.Valor_TotalComIva, e._ExtraOrcamental);
			string[] ff = FFeAtividade(e.FK_Folio);
			if (completo) {
				M_Encargo registo = new M_Encargo(idCompromisso);
				// A record that is not found falls through to the light result below even in full
				// mode, with dates parsed from the DTO text.
				if (!registo.IsNew) {
					EstadoPagamentoVoz estado = ParaEstado(e, pago, transicao, anulado, ff[0], ff[1],
						registo.DataRDFHasValue ? DataTipada(registo.DataRDF) : null,
						registo.DataAutorizacaoPagamHasValue ? DataTipada(registo.DataAutorizacaoPagam) : null);
					// Document number and payment date are filled in only for paid compromissos.
					if (pago) {
						PreencherPagamento(estado, registo);
					}
					return estado;
				}
			}
			return ParaEstado(e, pago, transicao, anulado, ff[0], ff[1]);
		}

		/// <summary>
		/// O número do documento da folha do cofre e a data em que o pagamento foi feito.
		/// </summary>
		private void PreencherPagamento(EstadoPagamentoVoz estado, M_Encargo m) {
			try {
				// Only positive sheet keys are looked up; a sheet that no longer exists gives
				// document number 0.
				if (m.FK_FolhaCofreHasValue && m.FK_FolhaCofre > 0) {
					estado.NumeroDocumentoPagamento = NumeroDocumentoDaFolha(m.FK_FolhaCofre);
				}
				if (m.DataPagamentoHasValue) {
					estado.DataPagamento = DataTipada(m.DataPagamento);
				}
			} catch (Exception ex) {
				// O pagamento não deixa de estar feito por o documento da folha não se ler.
				System.Diagnostics.Trace.TraceWarning("Acessibilidade: não foi possível ler o documento do pagamento do compromisso "
					+ estado.IdCompromisso + ": " + ex.Message);
			}
		}

		/// <summary>
		/// Years up to 1900 give null, so such a stored value is not spoken as a date; the time
		/// part is dropped.
		/// </summary>
		public static DateTime? DataTipada(DateTime d) {
			return d.Year > 1900 ? d.Date : null;
		}

		/// <returns>A data sem horas, ou nulo quando o texto não é uma data ou é de 1900 ou antes.</returns>
		public static DateTime? LerData(string texto) {
			string t = (texto ?? "").Trim();
			// Texts shorter than six characters return null without any parse attempt.
			if (t.Length < 6) {
				return null;
			}
			DateTime d;
			// The fixed formats are tried first with the invariant culture, then a free parse with
			// Portuguese rules, with day before month, then the machine culture; the first success
			// is used.
			if (!DateTime.TryParseExact(t, FormatosData, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
				&& !DateTime.TryParse(t, CultureInfo.GetCultureInfo("pt-PT"), DateTimeStyles.None, out d)
				&& !DateTime.TryParse(t, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) {
				return null;
			}
			return d.Year > 1900 ? d.Date : null;
		}

		/// <summary>
		/// Index 0 holds the fonte de financiamento number and index 1 the atividade number, both
		/// trimmed.
		/// </summary>
		private string[] FFeAtividade(int idFolio) {
			string[] cache;
			if (_folios.TryGetValue(idFolio, out cache)) {
				return cache;
			}
			// Keys of 0 or below and folios not found give two empty strings; a missing fonte or
			// atividade empties only its own slot.
			cache = new string[] { "", "" };
			if (idFolio > 0) {
				D_Folio folio = new D_Folio(idFolio);
				if (!folio.IsNew) {
					D_FonteFinanciamento ff = new D_FonteFinanciamento(folio.FK_FonteFinanciamento);
					D_Atividade at = new D_Atividade(folio.FK_Atividade);
					cache[0] = ff.IsNew ? "" : (ff.NumFonteFinanciamento ?? "").Trim();
					cache[1] = at.IsNew ? "" : (at.NumAtividade ?? "").Trim();
				}
			}
			// Empty results are cached too, so a missing folio is not read again; every caller
			// receives the same array instance.
			_folios[idFolio] = cache;
			return cache;
		}

		/// <summary>
		/// Compromissos com RDF para autorizar: o mesmo filtro de EncargosService.GetEncargosParaAutorizarPagamento.
		/// </summary>
		/// <returns>Ordenado pelo número do RDF e do compromisso.</returns>
		public List<EstadoPagamentoVoz> PorAutorizar(int idFornecedor) {
			// Keys of compromissos with a non-zero RDF number in the school and year; the service
			// list below is kept only where its key is in this set.
			HashSet<int> comRDF = new HashSet<int>();
			DataSet dsR = DB.Select(M_Encargo.Columns.PK_Encargo)
				.From(M_Encargo.Schema)
				.Where(M_Encargo.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
				.And(M_Encargo.Columns.AnoEconomico).IsEqualTo(_ctx.Ano)
				.And(M_Encargo.Columns.NumeroRDF).IsNotEqualTo(0)
				.ExecuteDataSet();
			if (dsR.Tables.Count > 0) {
				foreach (DataRow riga in dsR.Tables[0].Rows) {
					comRDF.Add(Convert.ToInt32(riga[0], CultureInfo.InvariantCulture));
				}
			}
			EncargosService svc = new EncargosService();
			List<DTOEncargo> candidatos = svc.GetEncargosParaAutorizarPagamento(_ctx.IdEscola, _ctx.Ano, false) ?? new List<DTOEncargo>();
			List<EstadoPagamentoVoz> lista = new List<EstadoPagamentoVoz>();
			foreach (DTOEncargo e in candidatos) {
				if (!comRDF.Contains(e.PK_Encargo)) {
					continue;
				}
				// An idFornecedor of 0 or below keeps every supplier.
				if (idFornecedor > 0 && e.FK_Fornecedor != idFornecedor) {
					continue;
				}
				if (!PodeSerPendente(e)) {
					continue;
				}
				EstadoPagamentoVoz estado = EstadoDe(e, false);
				// A null refusal from RegrasAutorizacao means the compromisso can be authorised;
				// any refusal text drops it.
				if (RegrasAutorizacao.Recusa(estado) == null) {
					lista.Add(estado);
				}
			}
			return lista.OrderBy(x => x.NumeroRDF).ThenBy(x => x.IdCompromisso).ToList();
		}

		private static bool PodeSerPendente(DTOEncargo e) {
			// Pending means not extra-budgetary, not SASE, not a reversal, not annulled in the
			// base, and with a total with VAT above 0.
			return !e._ExtraOrcamental && e.FKEncargoSASE == 0 && e._FKEncargoEstornado <= 0
				&& !CatalogoRDF.AnuladoNaBase(e) && e.Valor_TotalComIva > 0;
		}

		public PaginaPorAutorizar PaginaPorAutorizar(int idFornecedor, string texto, int pagina) {
			return Pagina(PorAutorizar(idFornecedor), texto, pagina);
		}

		public static PaginaPorAutorizar Pagina(List<EstadoPagamentoVoz> estados, string texto, int pagina) {
			List<EstadoPagamentoVoz> filtrados = Filtrar(estados, texto);
			// Pages start at 1 and anything lower becomes 1; a page past the end is not clamped
			// and gives an empty Itens.
			int p = pagina < 1 ? 1 : pagina;
			// Example: 12 items give (12 + 4) / 5 = 3 pages, and page 3 skips 10 and takes 2; no
			// items give 0 pages.
			return new PaginaPorAutorizar {
				Pagina = p,
				Total = filtrados.Count,
				TotalPaginas = (filtrados.Count + TamanhoPagina - 1) / TamanhoPagina,
				Tamanho = TamanhoPagina,
				Itens = filtrados.Skip((p - 1) * TamanhoPagina).Take(TamanhoPagina).Select(ParaItem).ToList()
			};
		}

		private static List<EstadoPagamentoVoz> Filtrar(List<EstadoPagamentoVoz> estados, string texto) {
			IEnumerable<EstadoPagamentoVoz> q = estados ?? new List<EstadoPagamentoVoz>();
			string t = (texto ?? "").Trim();
			if (t != "") {
				int numero;
				// All-digit text is read as an RDF number and must match exactly, so "45" does not
				// match a supplier name containing 45; other text matches the normalised supplier
				// name as a substring.
				bool rdf = int.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out numero);
				string procura = AnaliticaRDF.Normalizar(t);
				q = q.Where(x => rdf ? x.NumeroRDF == numero : AnaliticaRDF.Normalizar(x.Fornecedor).Contains(procura));
			}
			// Sorted again so paging gives the same pages whatever order the input had.
			return q.OrderBy(x => x.NumeroRDF).ThenBy(x => x.IdCompromisso).ToList();
		}

		private static CompromissoAutorizacaoVoz ParaItem(EstadoPagamentoVoz e) {
			// Dates are written as yyyy-MM-dd in the invariant culture, and a missing date stays
			// null.
			return new CompromissoAutorizacaoVoz {
				IdCompromisso = e.IdCompromisso,
				NumeroCompromisso = e.NumeroCompromisso,
				NumeroRDF = e.NumeroRDF,
				DataRDF = e.DataRDF.HasValue ? e.DataRDF.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null,
				Fornecedor = e.Fornecedor,
				TotalComIva = e.TotalComIva
			};
		}

		/// <summary>
		/// O número de autorização a propor: o último da escola no ano + 1.
		/// </summary>
		public int ProximoNumeroAutorizacao() {
			// A last number of 0 gives 1.
			return new EncargosService().GetUltimoNumeroAutorizacaoEncargo(_ctx.IdEscola, _ctx.Ano) + 1;
		}

		public double Saldo(int idFolio, int idClassificacao) {
			return new FolhaCofreService().GetSaldoParaDocumentoDespesa(idFolio, _ctx.Ano, _ctx.IdEscola, idClassificacao);
		}

		public bool TemAutopagto() {
			return UtilizadoresService.TemAcessoTipoMenu(_ctx.IdUtilizador, TipoAcesso.AUTOPAGTO);
		}
		}
}
