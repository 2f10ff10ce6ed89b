/*
 * The database of the data layer: the SQLite file named by CONTABILIDADE_BD (default
 * contabilidade.db in the working directory), created from schema.sql when the file is new.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ContabilidadeDAL.DALContab
{
    public static partial class DB
    {
        private static readonly object Bloqueio = new object();

        public static string Ficheiro => Environment.GetEnvironmentVariable("CONTABILIDADE_BD") ?? "contabilidade.db";

        /// <summary>Uma ligação aberta; a base de dados é criada quando o ficheiro é novo.</summary>
        public static SqliteConnection Ligacao()
        {
            lock (Bloqueio)
            {
                bool nova = !File.Exists(Ficheiro) || new FileInfo(Ficheiro).Length == 0;
                var ligacao = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Ficheiro }.ToString());
                ligacao.Open();
                if (nova)
                {
                    using (var leitor = new StreamReader(typeof(DB).Assembly.GetManifestResourceStream("ContabilidadeDAL.DALContab.schema.sql")))
                    using (var comando = ligacao.CreateCommand())
                    {
                        comando.CommandText = leitor.ReadToEnd();
                        comando.ExecuteNonQuery();
                    }
                }
                return ligacao;
            }
        }

        /// <summary>As linhas de uma consulta com parâmetros (nome, valor), lidas por ler.</summary>
        public static List<T> Lista<T>(string sql, Func<SqliteDataReader, T> ler, params (string Nome, object Valor)[] parametros)
        {
            var lista = new List<T>();
            using (var ligacao = Ligacao())
            using (var comando = Comando(ligacao, sql, parametros))
            using (var r = comando.ExecuteReader())
            {
                while (r.Read()) lista.Add(ler(r));
            }
            return lista;
        }

        /// <summary>O primeiro valor de um comando com parâmetros (nome, valor); null quando é nulo ou não há.</summary>
        public static object Valor(string sql, params (string Nome, object Valor)[] parametros)
        {
            using (var ligacao = Ligacao())
            using (var comando = Comando(ligacao, sql, parametros))
            {
                var valor = comando.ExecuteScalar();
                return valor is DBNull ? null : valor;
            }
        }

        private static SqliteCommand Comando(SqliteConnection ligacao, string sql, (string Nome, object Valor)[] parametros)
        {
            var comando = ligacao.CreateCommand();
            comando.CommandText = sql;
            foreach (var p in parametros) comando.Parameters.AddWithValue(p.Nome, p.Valor ?? DBNull.Value);
            return comando;
        }
    }
}
