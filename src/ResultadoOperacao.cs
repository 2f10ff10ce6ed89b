/*
 * Generic result envelope. Ok sets Sucesso and the data and always leaves a non-null warning list;
 * Falha sets the error list and leaves Dados at its default.
 */
using System.Collections.Generic;
using System.Linq;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Envelope único dos serviços: sucesso, dados, erros e avisos num formato estruturado.
    /// </summary>
    public class ResultadoOperacao<T>
    {
        public bool Sucesso { get; set; }
        public T Dados { get; set; }
        public List<string> Erros { get; set; } = new List<string>();
        public List<string> Avisos { get; set; } = new List<string>();

        public static ResultadoOperacao<T> Ok(T dados, IEnumerable<string> avisos = null)
        {
            return new ResultadoOperacao<T> { Sucesso = true, Dados = dados, Avisos = avisos == null ? new List<string>() : avisos.ToList() };
        }

        public static ResultadoOperacao<T> Falha(params string[] erros)
        {
            // Called with no arguments this gives an empty error list; a null array makes ToList
            // throw ArgumentNullException.
            return new ResultadoOperacao<T> { Sucesso = false, Erros = erros.ToList() };
        }
    }
}
