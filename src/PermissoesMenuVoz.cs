/*
 * Decides whether a user may perform an action on a voice-assistant menu. Pode holds the decision
 * itself, and Verificar turns it into a message for the caller: null to proceed,
 * SemPermissoesLidas when the settings are missing, or the caller's own text when refused. The
 * order of the checks matters: the Inovar user passes first, then CONSULTA can block writes, then
 * missing settings deny. PermissoesVoz supplies the CONSULTA test used by both, and picks the
 * single profile to act with.
 */
using System.Collections.Generic;
using System.Linq;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Decisões sobre as permissões de um menu do assistente por voz.
    /// </summary>
    public static class PermissoesMenuVoz
    {
        /// <summary>O bloqueio de CONSULTA vale para a escrita, não para a consulta.</summary>
        public static bool Pode(IEnumerable<string> perfis, bool inovar,
            IList<configuracaodeAcesso> acessos, string grupo, string nomeDescritivo,
            AcaoMenu acao, bool consultaBloqueiaEscrita = false)
        {
            if (inovar) return true;
            // With the flag on, a CONSULTA profile refuses every action except Ver before any
            // settings are looked at. inovar is passed as false because that case has already
            // returned.
            if (acao != AcaoMenu.Ver && consultaBloqueiaEscrita
                && PermissoesVoz.SoConsulta(perfis, false)) return false;
            if (acessos == null) return false;
            // Só conta a configuração de um perfil que o utilizador tem.
            var meus = (perfis ?? Enumerable.Empty<string>()).ToList();
            // The first matching entry in the order of acessos decides. When several of the user's
            // profiles configure the same menu, the list order chooses which one counts.
            var m = acessos.FirstOrDefault(a => meus.Contains(a.NomePerfil)
                && a.DescMenuPai == grupo && a.DescSubMenu == nomeDescritivo);
            // Sem configuração para o menu, ou com acesso total, pode.
            if (m == null || m.AcessoTotal) return true;
            // Gravar is allowed by either create or edit rights. Ver, and any other action, falls
            // to Visivel.
            switch (acao)
            {
                case AcaoMenu.Criar: return m.PCriar;
                case AcaoMenu.Editar: return m.PEditar;
                case AcaoMenu.Gravar: return m.PCriar || m.PEditar;
                case AcaoMenu.Apagar: return m.PApagar;
                default: return m.Visivel;
            }
        }

        /// <summary>A mensagem quando as permissões não foram lidas.</summary>
        public const string SemPermissoesLidas =
            "Não consegui verificar as suas permissões. Tente mais tarde ou contacte o apoio.";

        /// <summary>
        /// Null se a ação é permitida; caso contrário, a mensagem a mostrar.
        /// </summary>
        public static string Verificar(ContextoOperacao ctx, string grupo,
            string nomeDescritivo, AcaoMenu acao, string mensagemSemPermissao,
            bool consultaBloqueiaEscrita = false)
        {
            // O utilizador Inovar tem todas as permissões.
            if (ctx.UtilizadorInovar) return null;
            // O CONSULTA não pode gravar; nas ações de escrita isso veda a operação. Nas
            // operações de consulta (Ver) não faz diferença, não bloqueia.
            if (acao != AcaoMenu.Ver && consultaBloqueiaEscrita
                && PermissoesVoz.SoConsulta(ctx.Perfis, false)) return mensagemSemPermissao;
            // Sem as permissões lidas, nega em vez de deixar passar.
            if (ctx.Acessos == null) return SemPermissoesLidas;
            // The checks above repeat those in Pode so that missing settings get
            // SemPermissoesLidas instead of the generic refusal.
            return Pode(ctx.Perfis, false, ctx.Acessos, grupo, nomeDescritivo, acao,
                consultaBloqueiaEscrita) ? null : mensagemSemPermissao;
        }
    }

    /// <summary>
    /// O perfil de acesso - a parte que não depende do ficheiro de acessos.
    /// </summary>
    public static class PermissoesVoz
    {
        /// <summary>
        /// Se o utilizador tem o perfil CONSULTA. O utilizador Inovar nunca é
        /// tratado como só de consulta.
        /// </summary>
        public static bool SoConsulta(IEnumerable<string> perfis, bool inovar)
        {
            if (inovar || perfis == null) return false;
            // Whitespace and letter case are ignored, so " consulta " counts, and null entries are
            // treated as empty.
            return perfis.Any(p => string.Equals((p ?? "").Trim(), "CONSULTA", System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// O perfil com que o assistente atua: SUPERVISOR quando o utilizador o tem,
        /// senão o primeiro perfil; lista vazia se não houver nenhum.
        /// </summary>
        public static System.Collections.Generic.List<string> PerfilAtivo(
            System.Collections.Generic.IEnumerable<string> perfis)
        {
            // Blank entries are dropped before choosing. Example: "", "CONTABILIDADE", "
            // supervisor" give a list holding " supervisor" exactly as written, untrimmed. Without
            // a supervisor entry, the first non-blank one is used.
            var lista = (perfis ?? Enumerable.Empty<string>()).Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
            var s = lista.FirstOrDefault(p => string.Equals(p.Trim(), "SUPERVISOR", System.StringComparison.OrdinalIgnoreCase));
            if (s != null) return new System.Collections.Generic.List<string> { s };
            return lista.Count > 0 ? new System.Collections.Generic.List<string> { lista[0] } : new System.Collections.Generic.List<string>();
        }
    }
}
