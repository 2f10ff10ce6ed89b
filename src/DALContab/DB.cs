/*
 * The database of the data layer: the SQLite file named by CONTABILIDADE_BD (default
 * contabilidade.db in the working directory), created from schema.sql when the file is new.
 */
using System;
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
    }
}
