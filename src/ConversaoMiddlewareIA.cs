/*
 * Stateless JSON conversions built with Newtonsoft JObject. PedidoParaMiddleware turns an OpenAI
 * chat request into the middleware body, keeping only messages, tools and temperature and adding
 * modelId. ModeloDoPedido reads the requested model name so RespostaParaOpenAI can put it back
 * into the chat.completion response. That response is assembled from the middleware's content,
 * toolCalls, finishReason and token counts, and the private helpers normalise tool calls, the
 * finish reason, flattened text and integers along the way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;

namespace ContabilidadeDAL.Acessibilidade
{
    /// <summary>
    /// Vai e vem entre o pedido no formato OpenAI e o formato do middleware do ASE:
    /// [content] como texto, [arguments] como objeto, [modelId] preenchido com o deployment.
    /// Entra OpenAI e sai OpenAI. Função pura, sem rede.
    /// </summary>
    public static class ConversaoMiddlewareIA
    {
        /// <summary>Modelo por omissão quando o pedido não o traz.</summary>
        public const string ModeloPorOmissao = "assistente";

        public static string PedidoParaMiddleware(string corpoOpenAI, string modelId)
        {
            // Invalid JSON throws here; unlike ModeloDoPedido, this method does not catch it.
            JObject pedido = JObject.Parse(corpoOpenAI);
            // A missing or non-array messages field sends an empty list.
            JArray mensagens = pedido["messages"] as JArray ?? new JArray();

            // O [content] em partes ({type,text}) junta-se num só texto, separado por "\n".
            foreach (JObject mensagem in mensagens.OfType<JObject>())
            {
                // Only array contents are flattened, in place. Example: parts "Olá", an image part
                // with no text, and "Adeus" become "Olá\nAdeus", while string contents are left as
                // they are.
                if (mensagem["content"] is JArray partes)
                {
                    mensagem["content"] = TextoDasPartes(partes);
                }
            }

            // Every other request field, model included, is left out of the middleware body.
            JObject corpo = new JObject { ["messages"] = mensagens };

            // An empty tools array is omitted rather than sent.
            if (pedido["tools"] is JArray ferramentas && ferramentas.Count > 0)
            {
                corpo["tools"] = ferramentas;
            }

            // A temperature that is explicitly JSON null is omitted too.
            if (pedido["temperature"] != null && pedido["temperature"].Type != JTokenType.Null)
            {
                corpo["temperature"] = pedido["temperature"];
            }

            if (!string.IsNullOrWhiteSpace(modelId))
            {
                // A blank modelId leaves the field out; otherwise it is sent trimmed.
                corpo["modelId"] = modelId.Trim();
            }

            return corpo.ToString(Formatting.None);
        }

        /// <summary>O modelo pedido, para eco na resposta.</summary>
        public static string ModeloDoPedido(string corpoOpenAI)
        {
            try
            {
                // A missing or blank model, invalid JSON, or JSON that is not an object (the last
                // two raise a JsonException) all fall back to the default model name.
                string modelo = JObject.Parse(corpoOpenAI)["model"]?.ToString();
                return string.IsNullOrWhiteSpace(modelo) ? ModeloPorOmissao : modelo;
            }
            catch (JsonException)
            {
                return ModeloPorOmissao;
            }
        }

        public static string RespostaParaOpenAI(string corpoMiddleware, string modelo)
        {
            JObject resposta = JObject.Parse(corpoMiddleware);

            // A reply that already has a choices array is returned unchanged, so its model is not
            // replaced by the modelo argument.
            if (resposta["choices"] is JArray)
            {
                return corpoMiddleware; // já vem no formato OpenAI — entrega-se intacto
            }

            JArray toolCalls = NormalizarToolCalls(resposta["toolCalls"] as JArray);
            // Only a JSON string counts as content; an object, array or null is treated as no
            // text.
            string texto = resposta["content"] != null && resposta["content"].Type == JTokenType.String
                ? resposta["content"].ToString()
                : null;

            JObject mensagem = new JObject
            {
                ["role"] = "assistant",
                ["content"] = string.IsNullOrEmpty(texto) && toolCalls != null ? null : (texto ?? "")
            };
            if (toolCalls != null)
            {
                mensagem["tool_calls"] = toolCalls;
            }

            // A missing or non-integer count becomes 0, and the total is the sum of the two
            // counts.
            int promptTokens = Inteiro(resposta["promptTokens"]);
            int completionTokens = Inteiro(resposta["completionTokens"]);

            JObject saida = new JObject
            {
                ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"),
                ["object"] = "chat.completion",
                ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["model"] = string.IsNullOrWhiteSpace(modelo) ? ModeloPorOmissao : modelo,
                ["choices"] = new JArray
                {
                    new JObject
                    {
                        // There is always exactly one choice, at index 0.
                        ["index"] = 0,
                        ["message"] = mensagem,
                        ["finish_reason"] = Fim(resposta["finishReason"]?.ToString(), toolCalls != null)
                    }
                },
                ["usage"] = new JObject
                {
                    ["prompt_tokens"] = promptTokens,
                    ["completion_tokens"] = completionTokens,
                    ["total_tokens"] = promptTokens + completionTokens
                }
            };

            return saida.ToString(Formatting.None);
        }

        private static readonly string[] FinsConhecidos =
        {
            "stop", "length", "tool_calls", "content_filter", "function_call"
        };

        /// <summary>
        /// O [finishReason] do middleware num dos que a OpenAI define, com tool_calls
        /// prevalecendo e [stop] por omissão.
        /// </summary>
        private static string Fim(string fim, bool temToolCalls)
        {
            // Tool calls decide the reason regardless of what the middleware reported.
            if (temToolCalls)
            {
                return "tool_calls";
            }

            string eco = (fim ?? "").Trim().ToLowerInvariant();
            // Matching ignores case and spaces, so "Length" becomes "length". Unknown values and a
            // bare "tool_calls" with no actual calls both become "stop".
            return Array.Exists(FinsConhecidos, f => f == eco) && eco != "tool_calls" ? eco : "stop";
        }

        private static JArray NormalizarToolCalls(JArray toolCalls)
        {
            // Returning null for an empty list means the response gets no tool_calls field.
            if (toolCalls == null || toolCalls.Count == 0)
            {
                return null;
            }

            JArray saida = new JArray();
            foreach (JObject chamada in toolCalls.OfType<JObject>())
            {
                // A call with no function object still produces an entry, with name "" and
                // arguments "{}".
                JObject funcao = chamada["function"] as JObject ?? new JObject();

                // No middleware o [arguments] pode vir como objeto; a OpenAI espera uma string JSON.
                JToken brutos = funcao["arguments"];
                // Absent or null arguments become "{}", a string is kept as it is, and an object
                // such as {"nif":"1"} is serialised compactly to the string "{\"nif\":\"1\"}".
                string texto = brutos == null || brutos.Type == JTokenType.Null
                    ? "{}"
                    : brutos.Type == JTokenType.String
                        ? (string)brutos
                        : brutos.ToString(Formatting.None);

                string id = chamada["id"]?.ToString();
                saida.Add(new JObject
                {
                    ["id"] = string.IsNullOrWhiteSpace(id) ? "call_" + Guid.NewGuid().ToString("N") : id,
                    ["type"] = "function",
                    ["function"] = new JObject
                    {
                        ["name"] = funcao["name"]?.ToString() ?? "",
                        ["arguments"] = texto
                    }
                });
            }

            // If no element was a JSON object, the result is null, as for an empty list.
            return saida.Count > 0 ? saida : null;
        }

        /// <summary>
        /// Junta por "\n" os textos das partes ({type,text}); as partes sem texto ficam de fora.
        /// </summary>
        private static string TextoDasPartes(JArray partes)
        {
            StringBuilder texto = new StringBuilder();
            foreach (JObject parte in partes.OfType<JObject>())
            {
                string t = parte["text"]?.ToString();
                // Parts with no text, or with empty text, are skipped without leaving a blank
                // line.
                if (string.IsNullOrEmpty(t)) continue;
                if (texto.Length > 0) texto.Append('\n');
                texto.Append(t);
            }
            return texto.ToString();
        }

        private static int Inteiro(JToken valor)
        {
            if (valor == null || valor.Type == JTokenType.Null)
            {
                return 0;
            }

            // The token's text is parsed, so a value such as "abc" gives 0 instead of throwing.
            return int.TryParse(valor.ToString(), out int n) ? n : 0;
        }
    }
}
