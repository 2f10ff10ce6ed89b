/*
 * Runs receipt operations for the accessible and voice interface as two-step flows. A Validar call
 * checks menu permission, builds or loads the receipt and returns a preview with errors or
 * warnings. The matching Gravar or Apagar call runs that validation again before writing through
 * RecibosService. Searches and single-receipt lookups load the whole list for the school and year,
 * and payees are filled in from the supplier table by NIF. Dates are yyyy-MM-dd inside this layer
 * and become dd-MM-yyyy only in the DTO.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    public class RecibosAcessService
    {
        private const string SemPermissaoCriar = "Sem permissão para criar recibos.";
        private const string GrupoMenu = "Tabelas";
        private const string NomeMenu = "Recibos";
        private const string SemPermissaoVer = "Sem permissão para consultar recibos.";
        private const string SemPermissaoAlterar = "Sem permissão para alterar recibos.";
        private const string SemPermissaoApagar = "Sem permissão para apagar recibos.";
        private const string NaoExiste = "Esse recibo não existe neste ano económico.";
        public const string AvisoApagar = "O recibo é apagado de forma definitiva.";
        private readonly RecibosService _recibos = new RecibosService();
        private readonly FornecedorService _fornecedores = new FornecedorService();

        /// <summary>
        /// Order matters: null request, permission, completion (which may fetch a number and a
        /// supplier), duplicate-number check, then field rules. Errors stop the flow. Warnings are
        /// returned with the preview and do not block saving.
        /// </summary>
        public ResultadoOperacao<PreviaRecibo> Validar(ContextoOperacao ctx, PedidoRecibo pedido)
        {
            if (pedido == null) return ResultadoOperacao<PreviaRecibo>.Falha("Pedido vazio.");
            string erroPerm = PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Criar, SemPermissaoCriar, true);
            if (erroPerm != null) return ResultadoOperacao<PreviaRecibo>.Falha(erroPerm);

            PreviaRecibo previa = Completar(ctx, pedido);

            bool numeroJaExiste = !string.IsNullOrWhiteSpace(previa.Numero) &&
                _recibos.CheckNumReciboJaExiste(ctx.IdEscola, ctx.Ano, 0, previa.Numero);

            List<string> erros = ValidadorRecibo.Validar(previa, numeroJaExiste);
            if (erros.Count > 0) return ResultadoOperacao<PreviaRecibo>.Falha(erros.ToArray());

            var avisos = new List<string>();
            string avisoValor = ValidadorRecibo.AvisoValor(previa.Valor);
            if (avisoValor != null) avisos.Add(avisoValor);
            // Data is already validated as yyyy-MM-dd here, so its first four characters are the
            // year compared with ctx.Ano.
            if (!previa.Data.StartsWith(ctx.Ano.ToString(CultureInfo.InvariantCulture)))
                avisos.Add("A data não é do ano económico " + ctx.Ano + ".");
            if (ValidadorRecibo.DeveAvisarNifForaDosFornecedores(previa.Nif, previa.IdFornecedor))
                avisos.Add("O NIF não está nos fornecedores; o recibo fica só com o nome indicado.");
            return ResultadoOperacao<PreviaRecibo>.Ok(previa, avisos);
        }

        /// <summary>
        /// Permission is checked here and again inside Validar. The preview is rebuilt from the
        /// request, not taken from an earlier Validar call.
        /// </summary>
        public ResultadoOperacao<ReciboCriado> Gravar(ContextoOperacao ctx, PedidoRecibo pedido)
        {
            string erroPerm = PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Criar, SemPermissaoCriar, true);
            if (erroPerm != null) return ResultadoOperacao<ReciboCriado>.Falha(erroPerm);
            ResultadoOperacao<PreviaRecibo> validar = Validar(ctx, pedido);
            if (!validar.Sucesso) return ResultadoOperacao<ReciboCriado>.Falha(validar.Erros.ToArray());
            PreviaRecibo p = validar.Dados;
            // ParseExact cannot throw here because Validar has already rejected any date outside
            // yyyy-MM-dd.
            DateTime data = DateTime.ParseExact(p.Data, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The cheque number is stored only for Forma "C", and a new receipt gets an empty bank
            // name.
            var dto = new DTORecibo(0, p.IdFornecedor, p.Numero, data.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture),
                p.Nif, p.Nome, p.Descricao, p.Valor, p.Forma,
                p.Forma == "C" ? p.NumeroCheque : "", "");
            int id = _recibos.SaveRecibo(ctx.IdEscola, ctx.Ano, dto, ctx.LogIP);
            return ResultadoOperacao<ReciboCriado>.Ok(new ReciboCriado { IdRecibo = id, Numero = p.Numero }, null);
        }

        /// <summary>
        /// A null filter is replaced by a new FiltroRecibos. The whole year's list is loaded and
        /// then filtered and paged in memory.
        /// </summary>
        public ResultadoOperacao<PaginaRecibos> Pesquisar(ContextoOperacao ctx, FiltroRecibos filtro)
        {
            string erroPerm = PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Ver, SemPermissaoVer, false);
            if (erroPerm != null) return ResultadoOperacao<PaginaRecibos>.Falha(erroPerm);
            filtro = filtro ?? new FiltroRecibos();
            List<string> erros = PesquisaRecibos.Validar(filtro);
            if (erros.Count > 0) return ResultadoOperacao<PaginaRecibos>.Falha(erros.ToArray());
            List<ReciboResumo> todos = Lista(ctx).Select(ParaResumo).ToList();
            return ResultadoOperacao<PaginaRecibos>.Ok(
                PesquisaRecibos.Paginar(PesquisaRecibos.Filtrar(todos, filtro), filtro.Pagina, filtro.Tamanho), null);
        }

        /// <summary>
        /// Procurar gives null for an id of zero or less or an unknown id; both return NaoExiste.
        /// </summary>
        public ResultadoOperacao<ReciboResumo> Obter(ContextoOperacao ctx, int idRecibo)
        {
            string erroPerm = PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Ver, SemPermissaoVer, false);
            if (erroPerm != null) return ResultadoOperacao<ReciboResumo>.Falha(erroPerm);
            DTORecibo r = Procurar(ctx, idRecibo);
            return r == null ? ResultadoOperacao<ReciboResumo>.Falha(NaoExiste)
                : ResultadoOperacao<ReciboResumo>.Ok(ParaResumo(r), null);
        }

        /// <summary>
        /// Uses the Gravar menu action. "Antes" is the stored receipt and "Depois" is the request
        /// applied to it by EdicaoRecibo.Aplicar, with ProcurarFornecedor for NIF lookups. An edit
        /// that changes nothing is refused.
        /// </summary>
        public ResultadoOperacao<PreviaEdicaoRecibo> ValidarEdicao(ContextoOperacao ctx, PedidoEdicaoRecibo pedido)
        {
            if (pedido == null) return ResultadoOperacao<PreviaEdicaoRecibo>.Falha("Pedido vazio.");
            string erroPerm = PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Gravar,
                SemPermissaoAlterar, true);
            if (erroPerm != null) return ResultadoOperacao<PreviaEdicaoRecibo>.Falha(erroPerm);
            DTORecibo atual = Procurar(ctx, pedido.IdRecibo);
            if (atual == null) return ResultadoOperacao<PreviaEdicaoRecibo>.Falha(NaoExiste);

            ReciboResumo resumo = ParaResumo(atual);
            PreviaRecibo antes = EdicaoRecibo.ParaPrevia(resumo);
            PreviaRecibo depois = EdicaoRecibo.Aplicar(resumo, pedido, ProcurarFornecedor);
            if (!EdicaoRecibo.Alterou(antes, depois))
                return ResultadoOperacao<PreviaEdicaoRecibo>.Falha("Não indicou nada para alterar.");

            // The receipt's own key is passed so its current number is not reported as a duplicate
            // of itself.
            bool numeroJaExiste = !string.IsNullOrWhiteSpace(depois.Numero) &&
                _recibos.CheckNumReciboJaExiste(ctx.IdEscola, ctx.Ano, atual.PK_Recibo, depois.Numero);
            List<string> erros = ValidadorRecibo.Validar(depois, numeroJaExiste);
            if (erros.Count > 0) return ResultadoOperacao<PreviaEdicaoRecibo>.Falha(erros.ToArray());

            var avisos = new List<string>();
            // Warnings are raised only for fields that changed, so keeping an old zero value or an
            // out-of-year date does not warn again.
            if (depois.Valor != antes.Valor && ValidadorRecibo.AvisoValor(depois.Valor) != null)
                avisos.Add(ValidadorRecibo.AvisoValor(depois.Valor));
            if (depois.Data != antes.Data && !depois.Data.StartsWith(ctx.Ano.ToString(CultureInfo.InvariantCulture)))
                avisos.Add("A data não é do ano económico " + ctx.Ano + ".");
            if (depois.Nif != antes.Nif && ValidadorRecibo.DeveAvisarNifForaDosFornecedores(depois.Nif, depois.IdFornecedor))
                avisos.Add("O NIF não está nos fornecedores; o recibo fica só com o nome indicado.");
            return ResultadoOperacao<PreviaEdicaoRecibo>.Ok(
                new PreviaEdicaoRecibo { IdRecibo = atual.PK_Recibo, Antes = antes, Depois = depois }, avisos);
        }

        /// <summary>
        /// The record is loaded again after validation to keep its stored bank name, which the
        /// preview does not carry. If it no longer exists, NaoExiste is returned.
        /// </summary>
        public ResultadoOperacao<ReciboCriado> GravarEdicao(ContextoOperacao ctx, PedidoEdicaoRecibo pedido)
        {
            ResultadoOperacao<PreviaEdicaoRecibo> validar = ValidarEdicao(ctx, pedido);
            if (!validar.Sucesso) return ResultadoOperacao<ReciboCriado>.Falha(validar.Erros.ToArray());
            PreviaRecibo p = validar.Dados.Depois;
            DTORecibo atual = Procurar(ctx, pedido.IdRecibo);
            if (atual == null) return ResultadoOperacao<ReciboCriado>.Falha(NaoExiste);
            string banco = atual.Nome_Banco ?? "";
            DateTime data = DateTime.ParseExact(p.Data, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var dto = new DTORecibo(pedido.IdRecibo, p.IdFornecedor, p.Numero,
                data.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture),
                p.Nif, p.Nome, p.Descricao, p.Valor, p.Forma,
                p.Forma == "C" ? p.NumeroCheque : "", banco);
            // SaveRecibo is given the existing id; its return value is not used, and the result
            // reports the id from the request.
            _recibos.SaveRecibo(ctx.IdEscola, ctx.Ano, dto, ctx.LogIP);
            return ResultadoOperacao<ReciboCriado>.Ok(new ReciboCriado { IdRecibo = pedido.IdRecibo, Numero = p.Numero }, null);
        }

        /// <summary>
        /// On success the AvisoApagar warning is always attached, so the interface can warn before
        /// the second step.
        /// </summary>
        public ResultadoOperacao<ReciboResumo> ValidarApagar(ContextoOperacao ctx, PedidoApagarRecibo pedido)
        {
            if (pedido == null) return ResultadoOperacao<ReciboResumo>.Falha("Pedido vazio.");
            string erroPerm = PermissoesMenuVoz.Verificar(ctx, GrupoMenu, NomeMenu, AcaoMenu.Apagar,
                SemPermissaoApagar, true);
            if (erroPerm != null) return ResultadoOperacao<ReciboResumo>.Falha(erroPerm);
            DTORecibo r = Procurar(ctx, pedido.IdRecibo);
            return r == null ? ResultadoOperacao<ReciboResumo>.Falha(NaoExiste)
                : ResultadoOperacao<ReciboResumo>.Ok(ParaResumo(r),
                    new List<string> { AvisoApagar });
        }

        public ResultadoOperacao<ReciboApagado> Apagar(ContextoOperacao ctx, PedidoApagarRecibo pedido)
        {
            // The number is taken from the summary read before deletion, because the record is
            // gone afterwards.
            ResultadoOperacao<ReciboResumo> validar = ValidarApagar(ctx, pedido);
            if (!validar.Sucesso) return ResultadoOperacao<ReciboApagado>.Falha(validar.Erros.ToArray());
            _recibos.DeleteRecibo(pedido.IdRecibo, ctx.Ano, ctx.LogIP);
            return ResultadoOperacao<ReciboApagado>.Ok(new ReciboApagado
            {
                IdRecibo = pedido.IdRecibo,
                Numero = validar.Dados.Numero
            }, null);
        }

        /// <summary>
        /// A null list from the service becomes empty, so callers never see null.
        /// </summary>
        private List<DTORecibo> Lista(ContextoOperacao ctx)
        {
            return _recibos.GetListaRecibos(ctx.IdEscola, ctx.Ano) ?? new List<DTORecibo>();
        }

        /// <summary>
        /// A linear scan over the full year list; ids of zero or less return null without loading
        /// it.
        /// </summary>
        private DTORecibo Procurar(ContextoOperacao ctx, int idRecibo)
        {
            if (idRecibo <= 0) return null;
            return Lista(ctx).FirstOrDefault(r => r.PK_Recibo == idRecibo);
        }

        /// <summary>
        /// A NIF that does not parse as int gives null, and a supplier with key 0 counts as not
        /// found.
        /// </summary>
        private EntidadeVoz ProcurarFornecedor(string nif)
        {
            int n;
            if (!int.TryParse(nif, out n)) return null;
            DTOFornecedor f = _fornecedores.GetDadosFornecedorPeloNIF(n);
            return f != null && f.PK_Fornecedor != 0
                ? new EntidadeVoz { IdFornecedor = f.PK_Fornecedor, Nome = f.Nome_Fornecedor }
                : null;
        }

        /// <summary>
        /// The stored date goes through UtilService.CDateMinha into yyyy-MM-dd, and a blank one
        /// stays "". Forma is trimmed and upper-cased so it compares directly with FormasValidas.
        /// </summary>
        private static ReciboResumo ParaResumo(DTORecibo r)
        {
            string data = "";
            if (!string.IsNullOrWhiteSpace(r.Data_Recibo))
                data = UtilService.CDateMinha(r.Data_Recibo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return new ReciboResumo
            {
                IdRecibo = r.PK_Recibo,
                Numero = (r.Numero_Recibo ?? "").Trim(),
                Data = data,
                Nif = (r.NIF_Entidade ?? "").Trim(),
                Nome = (r.Nome_Entidade ?? "").Trim(),
                Descricao = r.Descricao_Recibo ?? "",
                Valor = r.Valor_Recibo,
                Forma = (r.Forma_Pagamento ?? "").Trim().ToUpperInvariant(),
                NumeroCheque = r.Numero_Cheque ?? "",
                IdFornecedor = r.FK_Fornecedor
            };
        }

        /// <summary>
        /// Spaces are removed from the NIF before lookup. The supplier is searched only for a NIF
        /// other than blank, "0" or NifSemFornecedor. A found supplier sets IdFornecedor, and its
        /// name is used only when the request gave none.
        /// </summary>
        private PreviaRecibo Completar(ContextoOperacao ctx, PedidoRecibo pedido)
        {
            string nif = (pedido.Nif ?? "").Replace(" ", "").Trim();
            string nome = (pedido.Nome ?? "").Trim();
            int idFornecedor = 0;
            int n;
            if (ValidadorRecibo.DeveProcurarFornecedor(nif) && int.TryParse(nif, out n))
            {
                DTOFornecedor f = _fornecedores.GetDadosFornecedorPeloNIF(n);
                if (f != null && f.PK_Fornecedor > 0)
                {
                    idFornecedor = f.PK_Fornecedor;
                    if (nome == "") nome = f.Nome_Fornecedor;
                }
            }
            return new PreviaRecibo
            {
                Numero = string.IsNullOrWhiteSpace(pedido.Numero)
                    ? _recibos.GetUltimoNumeroRecibo(ctx.IdEscola, ctx.Ano).ToString(CultureInfo.InvariantCulture)
                    : pedido.Numero.Trim(),
                Data = string.IsNullOrWhiteSpace(pedido.Data)
                    ? DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : pedido.Data.Trim(),
                Nif = nif,
                Nome = nome,
                IdFornecedor = idFornecedor,
                Descricao = (pedido.Descricao ?? "").Trim(),
                Valor = UtilService.Arredonda(pedido.Valor, 2),
                Forma = (pedido.Forma ?? "").Trim().ToUpperInvariant(),
                NumeroCheque = (pedido.NumeroCheque ?? "").Trim()
            };
        }
    }

    /// <summary>
    /// Flat view of a stored receipt: Data is yyyy-MM-dd or "", and text fields are never null.
    /// </summary>
    public class ReciboResumo
    {
        public int IdRecibo { get; set; }
        public string Numero { get; set; }
        public string Data { get; set; }
        public string Nif { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public double Valor { get; set; }
        public string Forma { get; set; }
        public string NumeroCheque { get; set; }
        public int IdFornecedor { get; set; }
    }

    public class ReciboCriado
    {
        public int IdRecibo { get; set; }
        public string Numero { get; set; }
    }

    /// <summary>
    /// A create or edit request after normalising, in the form the validator and save step read.
    /// </summary>
    public class PreviaRecibo
    {
        public string Numero { get; set; }
        public string Data { get; set; }
        public string Nif { get; set; }
        public string Nome { get; set; }
        public int IdFornecedor { get; set; }
        public string Descricao { get; set; }
        public double Valor { get; set; }
        public string Forma { get; set; }
        public string NumeroCheque { get; set; }
    }

    public class ReciboApagado
    {
        public int IdRecibo { get; set; }
        public string Numero { get; set; }
    }

    public static class ValidadorRecibo
    {
        public const int MaxNumero = 13;
        public const int MaxNome = 200;
        public const int MaxDescricao = 250;
        public const int MaxNumeroCheque = 50;
        public const int AnoMinimo = 1900;
        public const int AnoMaximo = 9999;
        /// <summary>
        /// Excluded from supplier lookup and from the not-a-supplier warning, but still checked by
        /// Validar as a NIF.
        /// </summary>
        public const string NifSemFornecedor = "999999999";
        /// <summary>
        /// Payment-form codes are compared upper-case; only "C" keeps a cheque number when saved.
        /// </summary>
        public static readonly string[] FormasValidas = { "C", "N", "T", "G" };

        /// <summary>
        /// True for a trimmed NIF that is not empty, "0" or NifSemFornecedor.
        /// </summary>
        public static bool DeveProcurarFornecedor(string nif)
        {
            nif = (nif ?? "").Trim();
            return nif != "" && nif != "0" && nif != NifSemFornecedor;
        }

        public static bool DeveAvisarNifForaDosFornecedores(string nif, int idFornecedor)
        {
            return DeveProcurarFornecedor(nif) && idFornecedor == 0;
        }

        /// <summary>
        /// Returns null for positive values, so callers add a warning only when the result is not
        /// null; a negative value is shown as its absolute amount.
        /// </summary>
        public static string AvisoValor(double valor)
        {
            if (valor == 0) return "O valor do recibo é zero.";
            if (valor < 0) return "O valor do recibo é negativo: menos " + ValidadorOrcamento.Euros(-valor) + ".";
            return null;
        }

        /// <summary>
        /// Collects every error instead of stopping at the first. A duplicate number is reported
        /// only when the number itself is well formed.
        /// </summary>
        public static List<string> Validar(PreviaRecibo previa, bool numeroJaExiste)
        {
            var erros = new List<string>();
            if (string.IsNullOrWhiteSpace(previa.Numero) || previa.Numero.Length > MaxNumero)
                erros.Add("Número de Recibo inválido.");
            else if (numeroJaExiste)
                erros.Add("Já existe este Número de Recibo.");

            DateTime data;
            // Strict yyyy-MM-dd with the year between AnoMinimo and AnoMaximo.
            if (!DateTime.TryParseExact(previa.Data ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out data) ||
                data.Year < AnoMinimo || data.Year > AnoMaximo)
                erros.Add("Data do Recibo inválida.");

            string nif = (previa.Nif ?? "").Trim();
            // Blank or "0" means no NIF and is accepted; otherwise it must be ASCII digits and
            // pass UtilService.ValidaNIF.
            if (nif != "" && nif != "0")
            {
                if (!nif.All(c => c >= '0' && c <= '9') || !UtilService.ValidaNIF(nif, true))
                    erros.Add("NIF inválido.");
            }

            if (string.IsNullOrWhiteSpace(previa.Nome))
                erros.Add("Nome Entidade inválido.");
            else if (previa.Nome.Length > MaxNome)
                erros.Add("O nome da entidade tem no máximo " + MaxNome + " caracteres.");

            if ((previa.Descricao ?? "").Length > MaxDescricao)
                erros.Add("A descrição tem no máximo " + MaxDescricao + " caracteres.");
            if ((previa.NumeroCheque ?? "").Length > MaxNumeroCheque)
                erros.Add("O número do cheque tem no máximo " + MaxNumeroCheque + " caracteres.");
            if (!FormasValidas.Contains((previa.Forma ?? "").ToUpperInvariant()))
                erros.Add("Forma de Pagamento inválida.");
            return erros;
        }
    }
}
