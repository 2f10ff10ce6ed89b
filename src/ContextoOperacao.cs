/*
 * Carries who is acting, in which school and year, with which access settings and profiles, and
 * whether the school has ASE. It also builds the user tag written to logs. The ASE answer is not
 * stored: each read of TemAse calls the supplied delegate.
 */
using ContabilidadeDAL.DALDTOs;
using System;
using System.Collections.Generic;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Contexto de uma operação: quem é, em que escola, perfis, se tem ASE.
    /// </summary>
    public class ContextoOperacao
    {
        public int IdEscola { get; set; }
        public int Ano { get; set; }
        public int IdUtilizador { get; set; }
        public string NomeUtilizador { get; set; } = "";
        public bool UtilizadorInovar { get; set; }
        public string LogIP { get; set; } = "";
        public List<configuracaodeAcesso> Acessos { get; set; }
        public List<string> Perfis { get; set; } = new List<string>();

        /// <summary>
        /// IP » nome em MAIÚSCULAS (mais » <c>idUtilizador</c> quando não é utilizador Inovar),
        /// truncado a 50 caracteres.
        /// </summary>
        public static string NomeParaLogs(string ip, string nome, int idUtilizador, bool inovar)
        {
            string logUser = ip + "\u00BB" + (nome ?? "").ToUpper();
            if (!inovar)
            {
                logUser += "\u00BB" + idUtilizador;
            }

            return logUser.Length <= 50 ? logUser : logUser.Substring(0, 50);
        }

        /// <summary>
        /// Verificação preguiçosa de se a escola tem ASE; sem ela o contexto não tem ASE.
        /// </summary>
        public Func<bool> VerificarTemAse { get; set; }

        /// <summary>
        /// With no delegate the answer is false, and each read calls the delegate again.
        /// VerificacaoTemAse.Obter has the matching Func&lt;bool&gt; shape and adds caching.
        /// </summary>
        public bool TemAse => VerificarTemAse != null && VerificarTemAse();
    }
}
