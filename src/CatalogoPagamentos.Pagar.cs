/*
 * Pages the list of compromissos to pay, rechecks a chosen set against the database, and proposes
 * and checks cash-sheet document numbers. PaginaDePagamento uses the same filter, page size and
 * rounding as Pagina, but each item also carries the authorisation date. ParaPagar rebuilds
 * PorPagarDaEscola and DoFornecedor, so only ids that still qualify come back.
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
		public PaginaPorPagar PaginaPorPagar(int idFornecedor, string texto, int pagina) {
			// No supplier name is passed, so PorPagar uses an empty name and collects no
			// out-of-batch list.
			return PaginaDePagamento(PorPagar(idFornecedor), texto, pagina);
		}

		/// <summary>
		/// A página por dizer, com as datas de RDF e de autorização em yyyy-MM-dd.
		/// </summary>
		public static PaginaPorPagar PaginaDePagamento(List<EstadoPagamentoVoz> estados, string texto, int pagina) {
			List<EstadoPagamentoVoz> filtrados = Filtrar(estados, texto);
			// Same clamping as Pagina: below 1 becomes 1, and a page past the end gives no items.
			int p = pagina < 1 ? 1 : pagina;
			return new PaginaPorPagar {
				Pagina = p,
				Total = filtrados.Count,
				TotalPaginas = (filtrados.Count + TamanhoPagina - 1) / TamanhoPagina,
				Tamanho = TamanhoPagina,
				Itens = filtrados.Skip((p - 1) * TamanhoPagina).Take(TamanhoPagina).Select(ParaItemPagamento).ToList()
			};
		}

		public static CompromissoPagamentoVoz ParaItemPagamento(EstadoPagamentoVoz e) {
			return new CompromissoPagamentoVoz {
				IdCompromisso = e.IdCompromisso,
				NumeroCompromisso = e.NumeroCompromisso,
				NumeroRDF = e.NumeroRDF,
				DataRDF = e.DataRDF.HasValue ? e.DataRDF.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null,
				DataAutorizacao = e.DataAutorizacao.HasValue ? e.DataAutorizacao.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null,
				Fornecedor = e.Fornecedor,
				TotalComIva = e.TotalComIva
			};
		}

		/// <summary>
		/// Os compromissos do fornecedor que o operador escolheu, voltando a consultar a base em vez de
		/// receber os registos do cliente.
		/// </summary>
		public List<DTOEncargo> ParaPagar(IEnumerable<int> idsCompromissos, int idFornecedor, string nome) {
			// Duplicate ids collapse in the set, and null or empty input returns an empty list
			// without a query.
			HashSet<int> ids = new HashSet<int>(idsCompromissos ?? Enumerable.Empty<int>());
			if (ids.Count == 0) {
				return new List<DTOEncargo>();
			}
			// Ids not of this supplier, already on a cash sheet or without RDF are dropped without
			// a message, so the result can be shorter than the request.
			return DoFornecedor(idFornecedor, nome, PorPagarDaEscola()).Where(e => ids.Contains(e.PK_Encargo)).ToList();
		}

		/// <summary>
		/// Número a propor para a FOLHA DO COFRE: o último número de folha desse dia + 1.
		/// </summary>
		public int ProximoNumeroDocumento(DateTime dia) {
			// A last number of 0 for the day gives 1.
			return new FolhaCofreService().GetUltimoNumeroFolhaCofre(dia.Year, dia.Date, false) + 1;
		}

		/// <summary>
		/// Quantas folhas do cofre deste ano na escola têm um número de documento igual ou maior que o
		/// que se propõe.
		/// </summary>
		public int FolhasPosteriores(DateTime dia) {
			// Example: a last number of 14 that day proposes 15, and every sheet of the year
			// numbered 15 or higher is counted; 0 means no sheet already holds the proposed number
			// or a later one.
			int proposto = ProximoNumeroDocumento(dia);
			DataSet ds = DB.Select(M_FolhaCofre.Columns.PK_FolhaCofre)
				.From(M_FolhaCofre.Schema)
				.Where(M_FolhaCofre.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
				.And(M_FolhaCofre.Columns.AnoEconomico).IsEqualTo(dia.Year)
				.And(M_FolhaCofre.Columns.NumeroDocumento).IsGreaterThanOrEqualTo(proposto)
				.ExecuteDataSet();
			return ds.Tables.Count == 0 ? 0 : ds.Tables[0].Rows.Count;
		}

		/// <summary>
		/// O número do documento guardado na folha do cofre, ou 0 quando a folha não existe.
		/// </summary>
		public int NumeroDocumentoDaFolha(int idFolhaCofre) {
			// Keys of 0 or below return 0 before any database read.
			if (idFolhaCofre <= 0) {
				return 0;
			}
			M_FolhaCofre folha = new M_FolhaCofre(idFolhaCofre);
			return folha.IsNew ? 0 : folha.NumeroDocumento;
		}

		/// <summary>
		/// Se uma data é um feriado na escola.
		/// </summary>
		public bool Feriado(DateTime dia) {
			// Only the date is passed, so the time part of dia does not change the answer.
			return new UtilService().DiaFeriado(dia.Date);
		}

		}
}
