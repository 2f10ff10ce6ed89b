/*
 * Answers yes/no and lookup questions for the payment flow of the school in the operation context.
 * Two checks pass straight to EncargosService, and account validation goes to ValidacaoService.
 * The cash-sheet questions query M_FolhaCofre and D_ProcessamentoIncompleto directly with
 * SubSonic, filtered by _ctx.IdEscola and the given year. Empty result sets give 0, an empty list
 * or false rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.Services;
using InovarMais.Core.Extensions;

namespace ContabilidadeDAL.Acessibilidade {

	/// <summary>
	/// O que o assistente de voz precisa de saber de um pagamento antes de o fazer: o compromisso
	/// está pago? anulado? é de transição?
	/// </summary>
	public partial class CatalogoPagamentos {

		public bool MantemNumeroRDF(int idCompromisso, int numeroRDF) {
			return new EncargosService().CheckCompromissoMantemNumeroRDF(idCompromisso, numeroRDF);
		}

		public bool PagoNaFolhaCofre(int idCompromisso) {
			return new EncargosService().CheckCompromissoPagoFolhaCofre(idCompromisso);
		}

		/// <summary>
		/// As contas pedidas que não batem com nenhuma conta do plano de contas do ano.
		/// </summary>
		public List<string> ContasInvalidas(IEnumerable<string> contas, int ano) {
			// Null and empty input both return an empty list before ValidacaoService is called,
			// and a null answer from the service also becomes an empty list, so callers can test
			// Count without a null check.
			List<string> codigos = (contas ?? Enumerable.Empty<string>()).ToList();
			if (codigos.Count == 0) {
				return new List<string>();
			}
			return new ValidacaoService().CheckContasPocValidas(ano, codigos) ?? new List<string>();
		}

		/// <summary>
		/// O maior número de folha do cofre do ano na escola.
		/// </summary>
		public int MaiorFolhaCofre(int ano) {
			// Ordering by PK_FolhaCofre descending and keeping the first row returns the highest
			// sheet key, not a document number; a school with no sheet in the year gives 0.
			DataSet ds = DB.Select("TOP 1 " + M_FolhaCofre.Columns.PK_FolhaCofre)
				.From(M_FolhaCofre.Schema)
				.Where(M_FolhaCofre.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
				.And(M_FolhaCofre.Columns.AnoEconomico).IsEqualTo(ano)
				.OrderDesc(M_FolhaCofre.Columns.PK_FolhaCofre)
				.ExecuteDataSet();
			if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 ||
				ds.Tables[0].Rows[0][0] == DBNull.Value) {
				return 0;
			}
			return Convert.ToInt32(ds.Tables[0].Rows[0][0], CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// As folhas do cofre do mesmo tipo na mesma data criadas depois de um número.
		/// </summary>
		public List<int> FolhasNovas(int ano, int depoisDe, DateTime dia, int idTipoMovimento) {
			// Keys greater than depoisDe select sheets inserted after a known key, and the date is
			// compared with dia.Date, so the time part of dia has no effect.
			DataSet ds = DB.Select(M_FolhaCofre.Columns.PK_FolhaCofre)
				.From(M_FolhaCofre.Schema)
				.Where(M_FolhaCofre.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
				.And(M_FolhaCofre.Columns.AnoEconomico).IsEqualTo(ano)
				.And(M_FolhaCofre.Columns.PK_FolhaCofre).IsGreaterThan(depoisDe)
				.And(M_FolhaCofre.Columns.Data).IsEqualTo(dia.Date)
				.And(M_FolhaCofre.Columns.FK_TipoMovimentoFolhaCofre).IsEqualTo(idTipoMovimento)
				.ExecuteDataSet();
			List<int> ids = new List<int>();
			if (ds.Tables.Count == 0) {
				return ids;
			}
			foreach (DataRow linha in ds.Tables[0].Rows) {
				ids.Add(Convert.ToInt32(linha[0], CultureInfo.InvariantCulture));
			}
			// Sorted here because the query has no ORDER BY.
			ids.Sort();
			return ids;
		}

		/// <summary>
		/// Se há processamentos de pagamento incompletos na escola e ano cuja folha do cofre existe.
		/// Um registo que não chegou a gravar a folha traz FK_OrigemRegisto a nulo.
		/// </summary>
		public bool TemPagamentoIncompleto(int ano) {
			string tipo = ApplicationHelper.TipoRegistoOperacoesPrograma.Programa.GetDescription();
			// Only rows of the Programa register type with the description PAGAMENTO RDF are
			// considered.
			DataSet ds = DB.Select(D_ProcessamentoIncompleto.Columns.FK_OrigemRegisto)
				.From(D_ProcessamentoIncompleto.Schema)
				.Where(D_ProcessamentoIncompleto.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
				.And(D_ProcessamentoIncompleto.Columns.AnoEconomico).IsEqualTo(ano)
				.And(D_ProcessamentoIncompleto.Columns.TipoRegisto).IsEqualTo(tipo)
				.And(D_ProcessamentoIncompleto.Columns.Descricao).IsEqualTo("PAGAMENTO RDF")
				.ExecuteDataSet();
			if (ds.Tables.Count == 0) {
				return false;
			}
			foreach (DataRow linha in ds.Tables[0].Rows) {
				if (linha[0] == DBNull.Value) {
					continue;
				}
				int idFolha = Convert.ToInt32(linha[0], CultureInfo.InvariantCulture);
				// The sheet must still exist: a key whose M_FolhaCofre loads as new, meaning it
				// was not found, is skipped, and the first existing sheet ends the loop with true.
				if (idFolha > 0 && !new M_FolhaCofre(idFolha).IsNew) {
					return true;
				}
			}
			return false;
		}
	}

}
