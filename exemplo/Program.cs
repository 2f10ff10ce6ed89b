/*
 * The start: calls one public method of ContabilidadeDAL.Acessibilidade from the command line.
 *   dotnet run --project exemplo -- Classe.Metodo '<JSON array of the other arguments>'
 * A ContextoOperacao parameter gets the context built from the environment (ESCOLA, ANO,
 * UTILIZADOR, NOME, INOVAR, PERFIS, IP); a Func<string, string> parameter gets the configuration
 * lookup (environment variables, ':' written as '__'). The result is printed as indented JSON.
 *   dotnet run --project exemplo -- --dados exemplo/dados.sql   loads a SQL script into the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ContabilidadeDAL.Acessibilidade;
using ContabilidadeDAL.DALContab;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Programa
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || !args[0].Contains('.') && args[0] != "--dados")
        {
            Console.Error.WriteLine("uso: exemplo Classe.Metodo '[argumentos em JSON]'");
            return 2;
        }

        if (args[0] == "--dados")
        {
            using (var ligacao = DB.Ligacao())
            using (var comando = ligacao.CreateCommand())
            {
                comando.CommandText = System.IO.File.ReadAllText(args[1]);
                comando.ExecuteNonQuery();
            }
            return 0;
        }

        string nomeClasse = args[0].Substring(0, args[0].LastIndexOf('.'));
        string nomeMetodo = args[0].Substring(args[0].LastIndexOf('.') + 1);
        var argumentos = args.Length > 1 ? JArray.Parse(args[1]) : new JArray();

        Type tipo = typeof(ContextoOperacao).Assembly.GetType("ContabilidadeDAL.Acessibilidade." + nomeClasse, true);
        // Among methods of that name, the one whose other parameters match the JSON array's length.
        MethodInfo metodo = tipo.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == nomeMetodo)
            .OrderBy(m => m.GetParameters().Length)
            .First(m => m.GetParameters().Count(p => !Injetado(p.ParameterType)) >= argumentos.Count);

        var valores = new List<object>();
        int i = 0;
        foreach (var p in metodo.GetParameters())
        {
            if (p.ParameterType == typeof(ContextoOperacao)) valores.Add(Contexto());
            else if (p.ParameterType == typeof(Func<string, string>)) valores.Add((Func<string, string>)Definicao);
            else if (i < argumentos.Count) valores.Add(argumentos[i++].ToObject(p.ParameterType));
            else valores.Add(p.HasDefaultValue ? p.DefaultValue : null);
        }

        object alvo = metodo.IsStatic ? null : Activator.CreateInstance(tipo);
        object resultado = metodo.Invoke(alvo, valores.ToArray());
        Console.WriteLine(JsonConvert.SerializeObject(resultado, Formatting.Indented));
        return 0;
    }

    private static bool Injetado(Type t) => t == typeof(ContextoOperacao) || t == typeof(Func<string, string>);

    private static string Definicao(string nome) => Environment.GetEnvironmentVariable(nome.Replace(":", "__"));

    private static string Env(string nome, string porDefeito) => Environment.GetEnvironmentVariable(nome) ?? porDefeito;

    private static ContextoOperacao Contexto()
    {
        int idEscola = int.Parse(Env("ESCOLA", "1"));
        var temAse = new VerificacaoTemAse(() => EscolaTemAse(idEscola), TimeSpan.FromMinutes(5));
        return new ContextoOperacao
        {
            Acessos = ConfiguracaoAcessosVoz.Obter(),
            VerificarTemAse = temAse.Obter,
            IdEscola = idEscola,
            Ano = int.Parse(Env("ANO", DateTime.Now.Year.ToString())),
            IdUtilizador = int.Parse(Env("UTILIZADOR", "1")),
            NomeUtilizador = Env("NOME", ""),
            UtilizadorInovar = Env("INOVAR", "false") == "true",
            LogIP = Env("IP", "127.0.0.1"),
            Perfis = Env("PERFIS", "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
        };
    }

    private static bool EscolaTemAse(int idEscola)
    {
        using (var ligacao = DB.Ligacao())
        using (var comando = ligacao.CreateCommand())
        {
            comando.CommandText = "SELECT TemAse FROM Escola WHERE IdEscola = $id";
            comando.Parameters.AddWithValue("$id", idEscola);
            return Convert.ToInt64(comando.ExecuteScalar() ?? 0L) != 0;
        }
    }
}
