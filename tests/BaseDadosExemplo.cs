/*
 * Creates one temporary database per test process from the example's SQL script; tests call
 * Garantir first, so all of them share that file.
 */
using System;
using System.IO;
using ContabilidadeDAL.DALContab;

/// <summary>One new database for the test run, with the example's sample school loaded.</summary>
public static class BaseDadosExemplo
{
    /// <summary>
    /// Lazy runs this factory once, even when several callers reach Garantir at the same time. The
    /// Guid in the file name gives each run its own file.
    /// </summary>
    private static readonly Lazy<string> Criada = new Lazy<string>(() =>
    {
        string ficheiro = Path.Combine(Path.GetTempPath(), "contabilidade-testes-" + Guid.NewGuid().ToString("N") + ".db");
        Environment.SetEnvironmentVariable("CONTABILIDADE_BD", ficheiro);
        string dados = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "exemplo", "dados.sql");
        using (var ligacao = DB.Ligacao())
        using (var comando = ligacao.CreateCommand())
        {
            comando.CommandText = File.ReadAllText(dados);
            comando.ExecuteNonQuery();
        }
        return ficheiro;
    });

    public static void Garantir() => _ = Criada.Value;
}
