/*
 * Keeps one process-wide copy of the per-menu access settings. They are read through
 * ModelPressistenceContabilidade.DesserializeModel and sorted by the profile order from
 * AcessoMenus.ConstroiDCPerfis. Obter serves the stored list while it is under two minutes old and
 * rereads it otherwise. All of this runs under one lock, so concurrent callers neither read twice
 * nor see a half-built list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ContabilidadeDAL.DALDTOs;
using ContabilidadeDAL.DAL;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Acessos por menu configurados. São guardados durante dois minutos, para
    /// que uma alteração feita na configuração se reflita pouco depois.
    /// </summary>
    public static class ConfiguracaoAcessosVoz
    {
        private static readonly TimeSpan Validade = TimeSpan.FromMinutes(2);
        private static readonly object Bloqueio = new object();
        private static List<configuracaodeAcesso> _cache;
        private static DateTime _lidaEm = DateTime.MinValue;

        /// <summary>Os acessos, ordenados pela ordem dos perfis.</summary>
        public static List<configuracaodeAcesso> Obter()
        {
            lock (Bloqueio)
            {
                // Every caller within the window receives the same list instance.
                if (_cache != null && DateTime.Now - _lidaEm < Validade) return _cache;
                try
                {
                    var lista = ModelPressistenceContabilidade.DesserializeModel();
                    // A null read, like an exception, returns null without updating _lidaEm, so
                    // the next call retries the read instead of serving the older list.
                    if (lista == null) return null;
                    var ordem = new AcessoMenus().ConstroiDCPerfis().Values.ToList();
                    _cache = OrdenarPorPerfis(lista, ordem);
                    _lidaEm = DateTime.Now;
                    return _cache;
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("Assistente por voz: não foi possível ler os acessos por menu: " + e.Message);
                    return null;
                }
            }
        }

        /// <summary>Posição na lista de perfis; o que não está na lista de perfis fica no fim.</summary>
        public static List<configuracaodeAcesso> OrdenarPorPerfis(
            IEnumerable<configuracaodeAcesso> lista, IList<string> ordem)
        {
            // OrderBy is stable, so entries of the same profile, or of unknown profiles, keep
            // their original relative order. Example: ordem A, B with entries for B, X, A comes
            // out as A, B, X.
            return lista.OrderBy(a => Posicao(ordem, a.NomePerfil)).ToList();
        }

        private static int Posicao(IList<string> ordem, string nome)
        {
            int i = ordem.IndexOf(nome);
            return i >= 0 ? i : int.MaxValue;
        }
    }
}
