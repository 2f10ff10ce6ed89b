/*
 * Keeps results in memory per key, so repeating an action within the validity period returns the
 * stored result instead of running the action again. Each call first purges expired entries, then
 * returns a stored result or runs the action and stores it if the guardar predicate accepts it.
 * All of this happens under one lock, so the action itself runs inside the lock and concurrent
 * calls wait, even for different keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Evita executar a mesma ação duas vezes dentro da validade, guardando os resultados em memória.
    /// O controlo é opcional: chave vazia/nula ou terminada em ":" executa sempre.
    /// </summary>
    public class RegistoIdempotencia
    {
        /// <summary>
        /// Key maps to (result boxed as object, time it was stored).
        /// </summary>
        private readonly Dictionary<string, Tuple<object, DateTime>> _itens = new Dictionary<string, Tuple<object, DateTime>>();
        private readonly object _lock = new object();
        private readonly TimeSpan _validade;
        private readonly Func<DateTime> _agora;

        public RegistoIdempotencia(TimeSpan validade, Func<DateTime> agora = null)
        {
            _validade = validade;
            // The clock can be injected; it defaults to local DateTime.Now.
            _agora = agora ?? (() => DateTime.Now);
        }

        public ResultadoOperacao<T> Executar<T>(string chave, Func<ResultadoOperacao<T>> acao)
        {
            // By default only successful results are stored.
            return Executar(chave, acao, r => r.Sucesso);
        }

        /// <summary>
        /// <paramref name="guardar"/> decide que resultados ficam guardados para as repetições da mesma chave.
        /// </summary>
        public ResultadoOperacao<T> Executar<T>(string chave, Func<ResultadoOperacao<T>> acao, Func<ResultadoOperacao<T>, bool> guardar)
        {
            lock (_lock)
            {
                // A blank key or a key ending in ":" bypasses the store entirely: the action runs
                // and nothing is stored.
                if (string.IsNullOrWhiteSpace(chave) || chave.EndsWith(":"))
                {
                    return acao();
                }

                // Entries whose age is greater than or equal to the validity are removed. With 10
                // minutes of validity, an entry stored at 10:00 is purged by a call at 10:10, and
                // the action runs again.
                foreach (string velha in _itens
                    .Where(i => _agora() - i.Value.Item2 >= _validade)
                    .Select(i => i.Key)
                    .ToList())
                {
                    _itens.Remove(velha);
                }

                if (_itens.TryGetValue(chave, out Tuple<object, DateTime> antiga))
                {
                    // Reusing a key with a different T makes this cast throw InvalidCastException.
                    return (ResultadoOperacao<T>)antiga.Item1;
                }

                ResultadoOperacao<T> resultado = acao();
                // Rejected results are returned but not stored, so the next call with the same key
                // runs the action again.
                if (guardar(resultado))
                {
                    _itens[chave] = new Tuple<object, DateTime>(resultado, _agora());
                }

                return resultado;
            }
        }
    }
}
