/*
 * Builds the target of an AI request from configuration values read through a lookup function and
 * shapes what goes back to the client. Destino picks the ASE middleware when a subkey is given and
 * Azure OpenAI otherwise, returning null when the Azure settings are incomplete. EstadoParaCliente
 * narrows provider status codes, and ExcertoErro cuts an error body down to one short line for
 * logging or display.
 */
using System;
using ContabilidadeDAL.AssistenteIA.Middleware;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Escolhe o destino do pedido de IA a partir da configuração — o middleware do ASE, quando há
    /// subchave, ou o Azure OpenAI — e trata o estado e o corpo de erro devolvidos. Função pura, sem rede.
    /// </summary>
    public static class EncaminhamentoIA
    {
        /// <summary>Versão da API do Azure OpenAI quando a configuração não a traz.</summary>
        public const string VersaoApiAzurePorDefeito = "2024-10-21";

        /// <summary>
        /// Só passam os códigos 2xx e o 429; os restantes passam a 502.
        /// </summary>
        public static int EstadoParaCliente(int estadoFornecedor)
        {
            // Examples: 200 and 429 pass through unchanged; 401 and 500 both become 502.
            return (estadoFornecedor >= 200 && estadoFornecedor <= 299) || estadoFornecedor == 429
                ? estadoFornecedor
                : 502;
        }

        /// <summary>O excerto do corpo de erro numa só linha, até <paramref name="maximo"/> caracteres.</summary>
        public static string ExcertoErro(string corpo, int maximo = 500)
        {
            if (string.IsNullOrEmpty(corpo))
            {
                return "";
            }

            // CRLF is replaced first so it becomes one space rather than two; longer text keeps
            // only its first maximo characters.
            string um = corpo.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
            return um.Length <= maximo ? um : um.Substring(0, maximo);
        }

        /// <summary>
        /// Com <paramref name="subChaveMiddleware"/>, o middleware do ASE; sem ela, o Azure OpenAI da
        /// configuração (null se a configuração estiver incompleta).
        /// </summary>
        public static DestinoIA Destino(Func<string, string> definicao, string subChaveMiddleware = null)
        {
            // A non-blank subkey picks the middleware even when the Azure settings are also
            // present.
            if (!string.IsNullOrWhiteSpace(subChaveMiddleware))
            {
                // O deployment não entra na URL — vai no [modelId].
                var config = ConfiguracaoMiddleware.Ler(definicao);
                // The base URL from ConfiguracaoMiddleware.Ler is joined as it is, and a null
                // ModelId becomes "".
                return new DestinoIA { Url = config.BaseUrl + "/api/v1/chat/completions", NomeCabecalho = "X-API-Key", Chave = subChaveMiddleware, Middleware = true, ModelId = config.ModelId ?? "" };
            }

            string endpoint = definicao("AssistenteIA:AzureOpenAI:Endpoint");
            string apiKey = definicao("AssistenteIA:AzureOpenAI:ApiKey");
            string deployment = definicao("AssistenteIA:AzureOpenAI:Deployment");
            // If any of the three settings is missing, there is no destination and null is
            // returned.
            if (string.IsNullOrWhiteSpace(endpoint) || string.IsNullOrWhiteSpace(apiKey) || string.IsNullOrWhiteSpace(deployment))
            {
                return null;
            }

            string versao = definicao("AssistenteIA:AzureOpenAI:ApiVersion");
            if (string.IsNullOrWhiteSpace(versao))
            {
                versao = VersaoApiAzurePorDefeito;
            }

            return new DestinoIA
            {
                Url = endpoint.TrimEnd('/') + "/openai/deployments/" + Uri.EscapeDataString(deployment) + "/chat/completions?api-version=" + versao,
                NomeCabecalho = "api-key",
                Chave = apiKey
            };
        }
    }
}
