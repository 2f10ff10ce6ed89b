/*
 * Plain settings for one AI endpoint, filled in by EncaminhamentoIA.Destino and read by the caller
 * that sends the request.
 */
namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// O destino do encaminhamento: o endereço do ponto de entrada e o cabeçalho da chave que o guarda.
    /// Quando [Middleware] o pedido é traduzido para o formato do middleware do ASE (ver ConversaoMiddlewareIA).
    /// </summary>
    public class DestinoIA
    {
        public string Url { get; set; } = "";
        public string NomeCabecalho { get; set; } = "";
        /// <summary>
        /// The key value that goes with the header named in NomeCabecalho: the subkey for the
        /// middleware, or the Azure OpenAI API key otherwise.
        /// </summary>
        public string Chave { get; set; } = "";
        public bool Middleware { get; set; }

        /// <summary>
        /// Só do destino middleware: o deployment enviado no campo [modelId] do pedido.
        /// Nos outros destinos vai vazio.
        /// </summary>
        public string ModelId { get; set; } = "";
    }
}
