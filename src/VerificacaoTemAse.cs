/*
 * Answers whether the school has ASE by calling a supplied check under a lock and remembering the
 * result. A true answer is kept for the object's lifetime, while a false one is only reused until
 * the period given to the constructor has passed.
 */
using System;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Se a escola usa o ASE, verificado com memória: o positivo fica, o negativo volta a
    /// verificar-se passado o prazo.
    /// </summary>
    public class VerificacaoTemAse
    {
        private readonly Func<bool> _verificar;
        private readonly TimeSpan _prazoSemAse;
        private readonly Func<DateTime> _agora;
        private readonly object _trinco = new object();
        /// <summary>
        /// Once true, this never goes back to false.
        /// </summary>
        private bool _temAse;
        private bool _verificado;
        private DateTime _verificadoEm;

        public VerificacaoTemAse(Func<bool> verificar, TimeSpan prazoSemAse, Func<DateTime> agora = null)
        {
            _verificar = verificar;
            _prazoSemAse = prazoSemAse;
            _agora = agora ?? (() => DateTime.Now);
        }

        /// <summary>
        /// O positivo é definitivo; o negativo só vale até ao prazo, depois verifica-se de novo.
        /// </summary>
        public bool Obter()
        {
            lock (_trinco)
            {
                if (_temAse)
                {
                    return true;
                }

                DateTime agora = _agora();
                // Example: with a 5-minute period and a false result at 10:00, calls at 10:04
                // return false without checking, and a call at 10:05 checks again.
                if (_verificado && agora - _verificadoEm < _prazoSemAse)
                {
                    return false;
                }

                // The check runs inside the lock. If it throws, nothing is updated, so the next
                // call tries again.
                _temAse = _verificar();
                _verificado = true;
                _verificadoEm = agora;
                return _temAse;
            }
        }
    }
}
