/*
 * The ASE middleware settings (base address and model id), read through the host's configuration
 * lookup under AssistenteIA:Middleware.
 */
using System;

namespace ContabilidadeDAL.AssistenteIA.Middleware
{
    /// <summary>Definições do middleware do ASE.</summary>
    public class ConfiguracaoMiddleware
    {
        public string BaseUrl { get; set; }
        public string ModelId { get; set; }

        public static ConfiguracaoMiddleware Ler(Func<string, string> definicao)
        {
            return new ConfiguracaoMiddleware
            {
                BaseUrl = (definicao("AssistenteIA:Middleware:BaseUrl") ?? "").TrimEnd('/'),
                ModelId = definicao("AssistenteIA:Middleware:ModelId")
            };
        }
    }
}
