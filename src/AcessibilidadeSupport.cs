/*
 * Two independent helpers for sign-in and requests. LimiteTentativas counts failed sign-ins per
 * name in memory under one lock and blocks a name for a fixed period once it reaches the maximum.
 * PoliticaSessao computes session expiry capped at twelve hours from sign-in, decides when a
 * renewal is worth issuing, hashes tokens and checks request years.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    public class LimiteTentativas
    {
        private readonly int _maximo;
        private readonly TimeSpan _bloqueio;
        private readonly Func<DateTime> _agora;
        /// <summary>
        /// Per trimmed, case-insensitive name: failure count and time of the latest failure.
        /// </summary>
        private readonly Dictionary<string, Tuple<int, DateTime>> _falhas = new Dictionary<string, Tuple<int, DateTime>>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        public LimiteTentativas(int maximo, TimeSpan bloqueio, Func<DateTime> agora = null)
        {
            _maximo = maximo;
            _bloqueio = bloqueio;
            _agora = agora ?? (() => DateTime.Now);
        }

        public bool EstaBloqueado(string utilizador)
        {
            lock (_lock)
            {
                Tuple<int, DateTime> f;
                // With maximum 5 and 15 minutes: the fifth failure at 10:00 blocks until 10:15. A
                // check at 10:15 or later removes the entry and allows the attempt.
                if (!_falhas.TryGetValue(Chave(utilizador), out f) || f.Item1 < _maximo) return false;
                if (_agora() - f.Item2 >= _bloqueio) { _falhas.Remove(Chave(utilizador)); return false; }
                return true;
            }
        }

        public void RegistarFalha(string utilizador)
        {
            lock (_lock)
            {
                var agora = _agora();
                var contador = 0;
                Tuple<int, DateTime> atual;
                // The count carries over only if the previous failure is within the blocking
                // period; otherwise it restarts at 1. Each failure resets the time, so a failure
                // while blocked extends the block. Expired entries of every name are purged here.
                if (_falhas.TryGetValue(Chave(utilizador), out atual) && agora - atual.Item2 < _bloqueio) contador = atual.Item1;
                foreach (var chave in _falhas.Where(kv => agora - kv.Value.Item2 >= _bloqueio).Select(kv => kv.Key).ToList()) _falhas.Remove(chave);
                _falhas[Chave(utilizador)] = Tuple.Create(contador + 1, agora);
            }
        }

        public void RegistarSucesso(string utilizador)
        {
            lock (_lock) { _falhas.Remove(Chave(utilizador)); }
        }

        private static string Chave(string utilizador) => (utilizador ?? "").Trim();

        public int NumeroEntradas { get { lock (_lock) { return _falhas.Count; } } }
    }

    // O que a entrada no sistema e cada pedido partilham: até quando dura a sessão e que anos
    // são aceites.
    public static class PoliticaSessao
    {
        public static readonly TimeSpan Duracao = TimeSpan.FromHours(8);

        private static readonly TimeSpan IntervaloRenovacao = TimeSpan.FromMinutes(10);

        public static readonly TimeSpan DuracaoMaxima = TimeSpan.FromHours(12);

        public static DateTime NovaExpiracao(DateTime agora)
        {
            return agora.Add(Duracao);
        }

        public static string ResumoToken(string token)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var bytes = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(token ?? ""));
                var saida = new System.Text.StringBuilder(64);
                // Lowercase hex of the SHA-256 of the UTF-8 token, 64 characters.
                foreach (var b in bytes) saida.Append(b.ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
                return saida.ToString();
            }
        }

        public static bool Expirou(DateTime expira, DateTime agora)
        {
            // The expiry instant itself already counts as expired.
            return agora >= expira;
        }

        public const int PrimeiroAnoSnc = 2018;

        public static bool AnoValido(int ano, int anoAtivo)
        {
            // With active year 2024: 2018 to 2025 inclusive.
            return ano >= PrimeiroAnoSnc && ano <= anoAtivo + 1;
        }

        public static DateTime NovaExpiracao(DateTime agora, DateTime inicio)
        {
            var folga = agora.Add(Duracao);
            var limite = inicio.Add(DuracaoMaxima);
            // Sign-in at 08:00 and a request at 15:00 give 23:00, capped to 20:00.
            return folga > limite ? limite : folga;
        }

        public static bool UltrapassouDuracaoMaxima(DateTime inicio, DateTime agora)
        {
            return agora >= inicio.Add(DuracaoMaxima);
        }

        public static bool DeveRenovar(DateTime expira, DateTime agora, DateTime inicio)
        {
            // Sign-in 08:00, expiry 16:00: at 08:05 the gain is 5 minutes, so no renewal; at 08:10
            // there is one. Near the cap the gain drops to zero and renewals stop.
            return NovaExpiracao(agora, inicio) - expira >= IntervaloRenovacao;
        }

        // O ano que o pedido indica no cabeçalho; sem valor, conta o ano ativo.
        public static int? AnoDoPedido(string valorCabecalho, int anoAtivo)
        {
            if (string.IsNullOrWhiteSpace(valorCabecalho)) return anoAtivo;
            int ano;
            // NumberStyles.None accepts digits only, so a sign gives null, as does a year outside
            // AnoValido.
            if (!int.TryParse(valorCabecalho.Trim(), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out ano)) return null;
            return AnoValido(ano, anoAtivo) ? ano : default(int?);
        }
    }
}
