/*
 * Checks how chat requests are routed, either to a middleware or to Azure OpenAI, how upstream
 * status codes and error text are passed back to the client, and how JSON is converted between the
 * OpenAI request shape and the middleware's shape. Settings come from an in-memory dictionary read
 * through a lookup delegate, so no configuration files are needed.
 */
using System.Collections.Generic;
using ContabilidadeDAL.Acessibilidade;
using Newtonsoft.Json.Linq;
using Xunit;

public class EncaminhamentoIATests
{
    /// <summary>
    /// The deployment name contains a space so the Azure URL check can show it percent-encoded as
    /// %20.
    /// </summary>
    private static readonly Dictionary<string, string> Definicoes = new Dictionary<string, string>
    {
        ["AssistenteIA:AzureOpenAI:Endpoint"] = "https://azure.local/",
        ["AssistenteIA:AzureOpenAI:ApiKey"] = "k",
        ["AssistenteIA:AzureOpenAI:Deployment"] = "gpt 4",
        ["AssistenteIA:Middleware:BaseUrl"] = "http://127.0.0.1:9000/",
        ["AssistenteIA:Middleware:ModelId"] = "modelo-ase",
    };

    private static string Ler(string nome) => Definicoes.TryGetValue(nome, out var v) ? v : null;

    [Fact]
    public void DestinoEscolheMiddlewareOuAzure()
    {
        var middleware = EncaminhamentoIA.Destino(Ler, "sub");
        Assert.Equal("http://127.0.0.1:9000/api/v1/chat/completions", middleware.Url);
        Assert.Equal("modelo-ase", middleware.ModelId);
        Assert.True(middleware.Middleware);

        var azure = EncaminhamentoIA.Destino(Ler);
        Assert.Equal("https://azure.local/openai/deployments/gpt%204/chat/completions?api-version=2024-10-21", azure.Url);
        Assert.Equal("api-key", azure.NomeCabecalho);
        // Hiding only the API key makes Destino return null instead of a route that has no
        // credential.
        Assert.Null(EncaminhamentoIA.Destino(n => n.EndsWith("ApiKey") ? null : Ler(n)));
    }

    [Fact]
    public void EstadoEExcertoParaOCliente()
    {
        // A 429 passes through unchanged, while an upstream 401 is turned into 502.
        Assert.Equal(429, EncaminhamentoIA.EstadoParaCliente(429));
        Assert.Equal(502, EncaminhamentoIA.EstadoParaCliente(401));
        // Each CRLF or LF becomes one space, and the optional second argument caps the length:
        // "abc" capped at 2 gives "ab".
        Assert.Equal("a b c", EncaminhamentoIA.ExcertoErro("a\r\nb\nc"));
        Assert.Equal("ab", EncaminhamentoIA.ExcertoErro("abc", 2));
    }

    [Fact]
    public void ConversaoIdaEVoltaDoMiddleware()
    {
        // Only the text parts of the content survive, joined by a newline, so the image part is
        // dropped. The null temperature and empty tools are left out of the body, and the model id
        // argument is trimmed.
        string pedido = "{\"model\":\"m1\",\"temperature\":null,\"tools\":[],\"messages\":[{\"role\":\"user\",\"content\":[{\"type\":\"text\",\"text\":\"Olá\"},{\"type\":\"image\"},{\"type\":\"text\",\"text\":\"Adeus\"}]}]}";
        var corpo = JObject.Parse(ConversaoMiddlewareIA.PedidoParaMiddleware(pedido, " ase "));
        Assert.Equal("Olá\nAdeus", (string)corpo["messages"][0]["content"]);
        Assert.Equal("ase", (string)corpo["modelId"]);
        Assert.Null(corpo["tools"]);
        Assert.Null(corpo["temperature"]);
        Assert.Equal("m1", ConversaoMiddlewareIA.ModeloDoPedido(pedido));
        Assert.Equal(ConversaoMiddlewareIA.ModeloPorOmissao, ConversaoMiddlewareIA.ModeloDoPedido("[1]"));

        // total_tokens is the sum of the prompt and completion counts: 2 + 3 = 5.
        var resposta = JObject.Parse(ConversaoMiddlewareIA.RespostaParaOpenAI("{\"content\":\"ok\",\"promptTokens\":2,\"completionTokens\":3}", "m1"));
        Assert.Equal("ok", (string)resposta["choices"][0]["message"]["content"]);
        Assert.Equal(5, (int)resposta["usage"]["total_tokens"]);
    }
}
