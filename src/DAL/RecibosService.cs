/*
 * The receipts of a school and economic year (table Recibo).
 */
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using Microsoft.Data.Sqlite;

namespace ContabilidadeDAL.DAL
{
    public class RecibosService
    {
        private const string Colunas = "FK_Fornecedor, Numero_Recibo, Data_Recibo, NIF_Entidade, Nome_Entidade, Descricao_Recibo, Valor_Recibo, Forma_Pagamento, Numero_Cheque, Nome_Banco";

        public List<DTORecibo> GetListaRecibos(int idEscola, int ano)
        {
            var lista = new List<DTORecibo>();
            using (var ligacao = DB.Ligacao())
            using (var comando = Comando(ligacao, "SELECT PK_Recibo, " + Colunas + " FROM Recibo WHERE FK_Escola = @escola AND Ano = @ano ORDER BY PK_Recibo", idEscola, ano))
            using (var r = comando.ExecuteReader())
            {
                while (r.Read())
                {
                    lista.Add(new DTORecibo(r.GetInt32(0), r.GetInt32(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetString(5),
                        r.GetString(6), r.GetDouble(7), r.GetString(8), r.GetString(9), r.GetString(10)));
                }
            }
            return lista;
        }

        /// <summary>O número a dar ao próximo recibo: o maior número do ano mais um.</summary>
        public int GetUltimoNumeroRecibo(int idEscola, int ano)
        {
            using (var ligacao = DB.Ligacao())
            using (var comando = Comando(ligacao, "SELECT COALESCE(MAX(CAST(Numero_Recibo AS INTEGER)), 0) + 1 FROM Recibo WHERE FK_Escola = @escola AND Ano = @ano", idEscola, ano))
            {
                return System.Convert.ToInt32(comando.ExecuteScalar());
            }
        }

        /// <summary>Se outro recibo (que não pkRecibo) do ano já tem este número.</summary>
        public bool CheckNumReciboJaExiste(int idEscola, int ano, int pkRecibo, string numero)
        {
            using (var ligacao = DB.Ligacao())
            using (var comando = Comando(ligacao, "SELECT COUNT(*) FROM Recibo WHERE FK_Escola = @escola AND Ano = @ano AND Numero_Recibo = @numero AND PK_Recibo <> @pk", idEscola, ano))
            {
                comando.Parameters.AddWithValue("@numero", numero.Trim());
                comando.Parameters.AddWithValue("@pk", pkRecibo);
                return System.Convert.ToInt32(comando.ExecuteScalar()) > 0;
            }
        }

        /// <summary>Cria o recibo (PK_Recibo 0) ou altera-o; devolve a sua chave.</summary>
        public int SaveRecibo(int idEscola, int ano, DTORecibo recibo, string logIP)
        {
            string sql = recibo.PK_Recibo == 0
                ? "INSERT INTO Recibo (FK_Escola, Ano, " + Colunas + ") VALUES (@escola, @ano, @fornecedor, @numero, @data, @nif, @nome, @descricao, @valor, @forma, @cheque, @banco); SELECT last_insert_rowid()"
                : "UPDATE Recibo SET FK_Fornecedor = @fornecedor, Numero_Recibo = @numero, Data_Recibo = @data, NIF_Entidade = @nif, Nome_Entidade = @nome, Descricao_Recibo = @descricao, "
                  + "Valor_Recibo = @valor, Forma_Pagamento = @forma, Numero_Cheque = @cheque, Nome_Banco = @banco WHERE PK_Recibo = @pk AND FK_Escola = @escola AND Ano = @ano; SELECT @pk";
            using (var ligacao = DB.Ligacao())
            using (var comando = Comando(ligacao, sql, idEscola, ano))
            {
                comando.Parameters.AddWithValue("@pk", recibo.PK_Recibo);
                comando.Parameters.AddWithValue("@fornecedor", recibo.FK_Fornecedor);
                comando.Parameters.AddWithValue("@numero", recibo.Numero_Recibo ?? "");
                comando.Parameters.AddWithValue("@data", recibo.Data_Recibo ?? "");
                comando.Parameters.AddWithValue("@nif", recibo.NIF_Entidade ?? "");
                comando.Parameters.AddWithValue("@nome", recibo.Nome_Entidade ?? "");
                comando.Parameters.AddWithValue("@descricao", recibo.Descricao_Recibo ?? "");
                comando.Parameters.AddWithValue("@valor", recibo.Valor_Recibo);
                comando.Parameters.AddWithValue("@forma", recibo.Forma_Pagamento ?? "");
                comando.Parameters.AddWithValue("@cheque", recibo.Numero_Cheque ?? "");
                comando.Parameters.AddWithValue("@banco", recibo.Nome_Banco ?? "");
                return System.Convert.ToInt32(comando.ExecuteScalar());
            }
        }

        public void DeleteRecibo(int pkRecibo, int ano, string logIP)
        {
            using (var ligacao = DB.Ligacao())
            using (var comando = Comando(ligacao, "DELETE FROM Recibo WHERE PK_Recibo = @pk AND Ano = @ano", 0, ano))
            {
                comando.Parameters.AddWithValue("@pk", pkRecibo);
                comando.ExecuteNonQuery();
            }
        }

        private static SqliteCommand Comando(SqliteConnection ligacao, string sql, int idEscola, int ano)
        {
            var comando = ligacao.CreateCommand();
            comando.CommandText = sql;
            comando.Parameters.AddWithValue("@escola", idEscola);
            comando.Parameters.AddWithValue("@ano", ano);
            return comando;
        }
    }
}
