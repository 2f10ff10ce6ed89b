/*
 * Builds EstadoPagamentoVoz records and the list of compromissos ready to be paid. PorPagar takes
 * candidates from EncargosService, for the whole school or one supplier, and keeps only those
 * present in PorPagarDaEscola, the compromissos with an RDF number and no cash sheet. Each one
 * becomes a light state, takes the typed dates from that query and passes through RegrasPagamento.
 * Compromissos left out can be reported by RDF number through the foraDoLote list.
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
		public static EstadoPagamentoVoz ParaEstado(DTOEncargo e, bool pago, bool transicao, bool anulado,
			string ff, string atividade) {
			// This overload reads the RDF and authorisation dates from the DTO text through
			// LerData, which gives null for text it cannot parse.
			return ParaEstado(e, pago, transicao, anulado, ff, atividade, LerData(e.Data_RDF), LerData(e.Data_AutorizacaoPag));
		}

		public static EstadoPagamentoVoz ParaEstado(DTOEncargo e, bool pago, bool transicao, bool anulado,
			string ff, string atividade, DateTime? dataRDF, DateTime? dataAutorizacao) {
			// Estornado and Ase come from positive keys; supplier name, FF and Atividade are never
			// null, because null becomes an empty string.
			return new EstadoPagamentoVoz {
				IdCompromisso = e.PK_Encargo,
				NumeroCompromisso = e.Numero_Compromisso,
				NumeroRDF = e.Numero_RDF,
				DataRDF = dataRDF,
				DataAutorizacao = dataAutorizacao,
				NumeroAutorizacao = e.NumAutorizacao,
				Pago = pago,
				Anulado = anulado,
				Estornado = e._FKEncargoEstornado > 0,
				ExtraOrcamental = e._ExtraOrcamental,
				Ase = e.FKEncargoSASE > 0,
				Transicao = transicao,
				TotalComIva = e.Valor_TotalComIva,
				IdFornecedor = e.FK_Fornecedor,
				Fornecedor = (e.Nome_Fornecedor ?? "").Trim(),
				IdFolio = e.FK_Folio,
				IdClassificacao = e.FK_ClassificacaoEconomica,
				FF = ff ?? "",
				Atividade = atividade ?? ""
			};
		}

		/// <summary>
		/// Exact formats LerData tries before the culture-based parses.
		/// </summary>
		private static readonly string[] FormatosData = { "dd-MM-yyyy", "dd/MM/yyyy", "d-M-yyyy", "d/M/yyyy", "yyyy-MM-dd", "dd.MM.yyyy" };

		/// <summary>
		/// Compromissos para pagar, de um fornecedor ou da escola toda se for 0 — o mesmo filtro de
		/// EncargosService.GetEncargosParaPagamento, só entre os que ainda não têm folha do cofre.
		/// </summary>
		/// <returns>Ordenado pelo número do RDF e do compromisso.</returns>
		public List<EstadoPagamentoVoz> PorPagar(int idFornecedor, string nome = "") {
			// A null list means the compromissos left out are not collected.
			return PorPagar(idFornecedor, nome, null);
		}

		/// <summary>
		/// Como o anterior, mas os números de RDF dos compromissos que FICAM DE FORA DO LOTE são
		/// juntados a <paramref name="foraDoLote"/> em vez de se perderem.
		/// </summary>
		public List<EstadoPagamentoVoz> PorPagar(int idFornecedor, string nome, List<int> foraDoLote) {
			// Built first because both branches below keep only keys present in it, which is why
			// the dictionary lookup inside the loop finds every key.
			Dictionary<int, PorPagarNaBase> daEscola = PorPagarDaEscola();
			List<DTOEncargo> candidatos;
			if (idFornecedor <= 0) {
				candidatos = (new EncargosService().GetEncargosParaPagamento(_ctx.IdEscola, _ctx.Ano, true)
					?? new List<DTOEncargo>()).Where(e => daEscola.ContainsKey(e.PK_Encargo)).ToList();
			} else {
				candidatos = DoFornecedor(idFornecedor, nome, daEscola);
			}

			List<EstadoPagamentoVoz> lista = new List<EstadoPagamentoVoz>();
			foreach (DTOEncargo e in candidatos) {
				if (!PodeSerPendente(e)) {
					// A compromisso that is not pending is reported as out of the batch unless it
					// is annulled in the base or has a total of 0 or less, so extra-budgetary,
					// SASE and reversed compromissos are named.
					if (foraDoLote != null && !CatalogoRDF.AnuladoNaBase(e) && e.Valor_TotalComIva > 0) {
						foraDoLote.Add(e.Numero_RDF);
					}
					continue;
				}
				EstadoPagamentoVoz estado = EstadoDe(e, false);
				PorPagarNaBase naBase = daEscola[e.PK_Encargo];
				// Dates from the typed database columns replace those the light state parsed from
				// DTO text.
				estado.DataRDF = naBase.DataRDF;
				estado.DataAutorizacao = naBase.DataAutorizacao;
				// A refusal from RegrasPagamento excludes the compromisso; it is reported unless
				// the state shows it annulled, which here also covers the service check.
				if (RegrasPagamento.Recusa(estado) != null) {
					if (foraDoLote != null && !estado.Anulado) {
						foraDoLote.Add(e.Numero_RDF);
					}
					continue;
				}
				lista.Add(estado);
			}
			return lista.OrderBy(x => x.NumeroRDF).ThenBy(x => x.IdCompromisso).ToList();
		}

		/// <summary>
		/// Data read once per key from M_Encargo: the supplier that DoFornecedor checks and the
		/// dates copied onto each state.
		/// </summary>
		private class PorPagarNaBase {
			public int IdFornecedor { get; set; }
			public DateTime? DataRDF { get; set; }
			public DateTime? DataAutorizacao { get; set; }
		}

		/// <summary>
		/// Os compromissos com RDF e sem folha do cofre da escola e ano, com o fornecedor e as datas
		/// de RDF e de autorização.
		/// </summary>
		private Dictionary<int, PorPagarNaBase> PorPagarDaEscola() {
			Dictionary<int, PorPagarNaBase> daEscola = new Dictionary<int, PorPagarNaBase>();
			// FK_FolhaCofre equal to 0 selects compromissos not yet on a cash sheet, and the RDF
			// number must be above 0.
			DataSet ds = DB.Select(M_Encargo.Columns.PK_Encargo, M_Encargo.Columns.FK_Fornecedor,
					M_Encargo.Columns.DataRDF, M_Encargo.Columns.DataAutorizacaoPagam)
				.From(M_Encargo.Schema)
				.Where(M_Encargo.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
				.And(M_Encargo.Columns.AnoEconomico).IsEqualTo(_ctx.Ano)
				.And(M_Encargo.Columns.FK_FolhaCofre).IsEqualTo(0)
				.And(M_Encargo.Columns.NumeroRDF).IsGreaterThan(0)
				.ExecuteDataSet();
			if (ds.Tables.Count == 0) {
				return daEscola;
			}
			foreach (DataRow linha in ds.Tables[0].Rows) {
				int id = Convert.ToInt32(linha[0], CultureInfo.InvariantCulture);
				// Null columns become 0 or null, and dates in 1900 or earlier become null through
				// DataTipada.
				daEscola[id] = new PorPagarNaBase {
					IdFornecedor = linha[1] == DBNull.Value ? 0 : Convert.ToInt32(linha[1], CultureInfo.InvariantCulture),
					DataRDF = linha[2] == DBNull.Value ? null : DataTipada(Convert.ToDateTime(linha[2], CultureInfo.InvariantCulture)),
					DataAutorizacao = linha[3] == DBNull.Value ? null : DataTipada(Convert.ToDateTime(linha[3], CultureInfo.InvariantCulture))
				};
			}
			return daEscola;
		}

		private List<DTOEncargo> DoFornecedor(int idFornecedor, string nome, Dictionary<int, PorPagarNaBase> daEscola) {
			// When no unpaid compromisso with RDF belongs to the supplier, an empty list is
			// returned without calling the service.
			if (!daEscola.Values.Any(x => x.IdFornecedor == idFornecedor)) {
				return new List<DTOEncargo>();
			}
			List<DTOEncargo> dependentes = new EncargosService().GetEncargosParaPagamentoDoFornecedor(
				_ctx.IdEscola, _ctx.Ano, idFornecedor, nome ?? "", true);
			// The service result is cut down to the keys in daEscola, which drops rows already on
			// a cash sheet or without RDF.
			return (dependentes ?? new List<DTOEncargo>()).Where(e => daEscola.ContainsKey(e.PK_Encargo)).ToList();
		}
		}
}
