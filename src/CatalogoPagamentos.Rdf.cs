/*
 * Finds the single compromisso the operator means from an RDF number or a compromisso number said
 * aloud, and holds the instance state used by the other parts of the class. Queries fetch the
 * matching keys for the school and year, and EncargosService loads each DTOEncargo. The static
 * Escolher methods then pick one, or write a spoken message into erros and return null. A supplier
 * said as digits is resolved to a key by IdFornecedorDito, and other text is matched against
 * normalised supplier names.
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
		/// Items per page for both spoken lists; page counts round up, so 6 items make 2 pages.
		/// </summary>
		public const int TamanhoPagina = 5;

		private readonly ContextoOperacao _ctx;
		private readonly CatalogoRDF _rdf;
		/// <summary>
		/// Fonte de financiamento and atividade numbers per folio key, filled by FFeAtividade and
		/// kept for the life of this instance.
		/// </summary>
		private readonly Dictionary<int, string[]> _folios = new Dictionary<int, string[]>();

		public CatalogoPagamentos(ContextoOperacao ctx) {
			_ctx = ctx;
			// CatalogoRDF gets the same context, so school and year agree between both lookups.
			_rdf = new CatalogoRDF(ctx);
		}

		/// <summary>
		/// 1º passo do Pagamentos: pelo número do RDF.
		/// </summary>
		/// <param name="fornecedor">Em branco, nunca se restringe. Confere-se por NIF ou código quando
		/// é um número, e pelo nome nos outros casos.</param>
		public DTOEncargo PorRDF(int numeroRDF, List<string> erros, string fornecedor = null) {
			// Zero or negative numbers stop here with a prompt, before any query runs.
			if (numeroRDF <= 0) {
				erros.Add("Diga o número do RDF.");
				return null;
			}
			DataSet ds = DB.Select(M_Encargo.Columns.PK_Encargo)
				.From(M_Encargo.Schema)
				.Where(M_Encargo.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
				.And(M_Encargo.Columns.AnoEconomico).IsEqualTo(_ctx.Ano)
				.And(M_Encargo.Columns.NumeroRDF).IsEqualTo(numeroRDF)
				.OrderAsc(M_Encargo.Columns.PK_Encargo)
				.ExecuteDataSet();
			EncargosService svc = new EncargosService();
			List<DTOEncargo> todos = new List<DTOEncargo>();
			if (ds.Tables.Count > 0) {
				foreach (DataRow linha in ds.Tables[0].Rows) {
					// Keys that GetEncargo cannot load are skipped, and the rest keep ascending
					// key order, which decides the record EscolherDoRDF returns when it takes the
					// first.
					DTOEncargo e = svc.GetEncargo(Convert.ToInt32(linha[0], CultureInfo.InvariantCulture));
					if (e != null) {
						todos.Add(e);
					}
				}
			}
			return EscolherDoRDF(todos, numeroRDF, erros, fornecedor, IdFornecedorDito(fornecedor));
		}

		/// <summary>
		/// Lê o que o operador disse como código de fornecedor: só onde o texto é mesmo um número.
		/// Com 9 algarismos procura-se pelo NIF. Devolve 0 quando não se trata de fornecedor nenhum,
		/// -1 quando é um número mas não há fornecedor com ele.
		/// </summary>
		public int IdFornecedorDito(string texto) {
			// Spaces are removed so a NIF read in groups, such as 123 456 789, becomes nine
			// digits.
			string t = (texto ?? "").Trim().Replace(" ", "");
			int numero;
			// Empty text, any non-digit, or a value too large for int returns 0, and callers then
			// match the supplier by name.
			if (t.Length == 0 || !t.All(ch => ch >= '0' && ch <= '9') ||
				!int.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out numero)) {
				return 0;
			}
			if (t.Length == 9) {
				DTOFornecedor porNif = new FornecedorService().GetDadosFornecedorPeloNIF(numero);
				// A NIF with no supplier gives -1, which equals no FK_Fornecedor, so the choice
				// ends with a "no RDF of this supplier" message instead of a name search.
				return porNif != null && porNif.PK_Fornecedor != 0 ? porNif.PK_Fornecedor : -1;
			}
			// Any other digit count is read as a supplier code.
			DTOFornecedor porCodigo = new CatalogoCompromissos(_ctx).Fornecedor(numero);
			return porCodigo == null ? -1 : porCodigo.PK_Fornecedor;
		}

		/// <summary>
		/// Escolhe, entre os compromissos com RDF de um número lido, o que se confirma — ou que não pode
		/// escolher nenhum. Um número de RDF pode repetir-se por fornecedor no mesmo ano; com vários,
		/// pede-se o fornecedor.
		/// </summary>
		public static DTOEncargo EscolherDoRDF(List<DTOEncargo> todos, int numeroRDF, List<string> erros, string fornecedor = null, int idFornecedor = 0) {
			// Records annulled in the base are dropped first; if none remain, the RDF is reported
			// as not existing this year.
			List<DTOEncargo> normais = (todos ?? new List<DTOEncargo>()).Where(e => !CatalogoRDF.AnuladoNaBase(e)).ToList();
			if (normais.Count == 0) {
				erros.Add("Não existe o RDF nº " + numeroRDF + " neste ano.");
				return null;
			}
			// Own compromissos are neither linked to SASE nor extra-budgetary; when there are
			// none, all remaining records stay candidates.
			List<DTOEncargo> proprios = normais.Where(e => e.FKEncargoSASE == 0 && !e._ExtraOrcamental).ToList();
			List<DTOEncargo> candidatos = proprios.Count > 0 ? proprios : normais;
			if (!string.IsNullOrWhiteSpace(fornecedor)) {
				string dito = AnaliticaRDF.Normalizar(fornecedor);
				// A resolved key, including -1, filters by FK_Fornecedor; 0 means the text was not
				// a number, so the normalised supplier name must contain the normalised text.
				candidatos = idFornecedor != 0
					? candidatos.Where(e => e.FK_Fornecedor == idFornecedor).ToList()
					: candidatos.Where(e => AnaliticaRDF.Normalizar(e.Nome_Fornecedor).Contains(dito)).ToList();
				if (candidatos.Count == 0) {
					erros.Add("Não há nenhum RDF nº " + numeroRDF + " de " + fornecedor.Trim() + ".");
					return null;
				}
			}
			// With no own compromissos the first candidate is taken even when several remain; with
			// own ones, a single candidate is accepted.
			if (candidatos.Count == 1 || proprios.Count == 0) {
				return candidatos[0];
			}
			// Example: two own candidates from suppliers A and B produce "de A e de B: diga o
			// fornecedor"; two from the same supplier cannot be told apart by voice, so the screen
			// is suggested.
			List<string> fornecedores = candidatos.Select(e => (e.Nome_Fornecedor ?? "").Trim())
				.Where(n => n != "").Distinct().ToList();
			erros.Add(fornecedores.Count > 1
				? "Há vários compromissos com o RDF nº " + numeroRDF + ", de " + string.Join(" e de ", fornecedores) + ": diga o fornecedor."
				: "Há vários compromissos com o RDF nº " + numeroRDF + " do mesmo fornecedor; trate-o no ecrã.");
			return null;
		}

		/// <summary>
		/// 2º passo: pelo número do compromisso.
		/// </summary>
		/// <param name="fornecedor">Só passa a importar quando há mais de um compromisso com o mesmo
		/// número, para escolher pelo fornecedor.</param>
		public DTOEncargo PorCompromisso(int numero, List<string> erros, string fornecedor = null) {
			return _rdf.Compromisso(numero, erros, fornecedor);
		}

		/// <summary>
		/// Como <see cref="PorCompromisso"/>, mas só entre os compromissos com RDF; sem nenhum, recorre
		/// a <see cref="PorCompromisso"/>.
		/// </summary>
		public DTOEncargo PorCompromissoComRDF(int numero, List<string> erros, string fornecedor = null) {
			if (numero <= 0) {
				erros.Add("Diga o número do compromisso.");
				return null;
			}
			// Same lookup as PorRDF, but by compromisso number and limited to rows whose RDF
			// number is not 0.
			DataSet ds = DB.Select(M_Encargo.Columns.PK_Encargo)
				.From(M_Encargo.Schema)
				.Where(M_Encargo.Columns.FK_Escola).IsEqualTo(_ctx.IdEscola)
				.And(M_Encargo.Columns.AnoEconomico).IsEqualTo(_ctx.Ano)
				.And(M_Encargo.Columns.NumeroCompromisso).IsEqualTo(numero)
				.And(M_Encargo.Columns.NumeroRDF).IsNotEqualTo(0)
				.OrderAsc(M_Encargo.Columns.PK_Encargo)
				.ExecuteDataSet();
			EncargosService svc = new EncargosService();
			List<DTOEncargo> todos = new List<DTOEncargo>();
			if (ds.Tables.Count > 0) {
				foreach (DataRow linha in ds.Tables[0].Rows) {
					DTOEncargo e = svc.GetEncargo(Convert.ToInt32(linha[0], CultureInfo.InvariantCulture));
					if (e != null) {
						todos.Add(e);
					}
				}
			}
			// The error count taken before the choice separates a refusal from the case where
			// nothing with RDF qualified, which adds no message and returns null.
			int antes = erros.Count;
			DTOEncargo escolhido = EscolherDoCompromisso(todos, numero, erros, fornecedor, IdFornecedorDito(fornecedor));
			if (escolhido != null || erros.Count > antes) {
				return escolhido;
			}
			// Reached only when no compromisso with RDF qualified; CatalogoRDF then searches by
			// the number without the RDF restriction.
			return PorCompromisso(numero, erros, fornecedor);
		}

		/// <summary>
		/// A escolha entre compromissos com RDF do mesmo número. Com vários, e sem fornecedor, ninguém
		/// escolhe; com o fornecedor dito, escolhe o dele.
		/// </summary>
		public static DTOEncargo EscolherDoCompromisso(List<DTOEncargo> todos, int numero, List<string> erros, string fornecedor = null, int idFornecedor = 0) {
			// Rows with RDF 0 or annulled in the base are removed; an empty result returns null
			// without a message, so PorCompromissoComRDF can fall back.
			List<DTOEncargo> comRdf = (todos ?? new List<DTOEncargo>())
				.Where(e => e.Numero_RDF != 0 && !CatalogoRDF.AnuladoNaBase(e)).ToList();
			if (comRdf.Count == 0) {
				return null;
			}
			List<DTOEncargo> candidatos = comRdf.Where(e => e.FKEncargoSASE == 0 && !e._ExtraOrcamental).ToList();
			// When every row is SASE or extra-budgetary, the first by key is returned and the
			// supplier text is ignored.
			if (candidatos.Count == 0) {
				return comRdf[0];
			}
			if (!string.IsNullOrWhiteSpace(fornecedor)) {
				string dito = AnaliticaRDF.Normalizar(fornecedor);
				candidatos = idFornecedor != 0
					? candidatos.Where(e => e.FK_Fornecedor == idFornecedor).ToList()
					: candidatos.Where(e => AnaliticaRDF.Normalizar(e.Nome_Fornecedor).Contains(dito)).ToList();
				if (candidatos.Count == 0) {
					erros.Add("Não há nenhum compromisso nº " + numero + " com RDF de " + fornecedor.Trim() + ".");
					return null;
				}
			}
			if (candidatos.Count == 1) {
				return candidatos[0];
			}
			// Example: candidates with RDF 12, 7 and 12 produce the list "7", "12" in ascending
			// order, and the operator is asked for the RDF.
			List<string> rdf = candidatos.Select(e => e.Numero_RDF).Distinct().OrderBy(n => n)
				.Select(n => n.ToString(CultureInfo.InvariantCulture)).ToList();
			erros.Add("O compromisso nº " + numero + " tem vários RDF (" + AutorizacaoAcessService.Juntar(rdf) + "): diga o RDF.");
			return null;
		}
	}
}
