/*
 * The receipts of a school and economic year (table Recibo).
 */
using System;
using System.Collections.Generic;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;

namespace ContabilidadeDAL.DAL
{
    /// <summary>
    /// Every read here is scoped by FK_Escola and Ano, so receipt numbers are counted per school
    /// and year. A caller can take the next number from GetUltimoNumeroRecibo and test it with
    /// CheckNumReciboJaExiste before calling SaveRecibo.
    /// </summary>
    public class RecibosService
    {
        /// <summary>
        /// The SELECT in GetListaRecibos and the INSERT in SaveRecibo both use this list, so its
        /// order must match the reader's ordinals 1 to 10 and the VALUES list.
        /// </summary>
        private const string Colunas = "FK_Fornecedor, Numero_Recibo, Data_Recibo, NIF_Entidade, Nome_Entidade, Descricao_Recibo, Valor_Recibo, Forma_Pagamento, Numero_Cheque, Nome_Banco";

        public List<DTORecibo> GetListaRecibos(int idEscola, int ano)
        {
            // PK_Recibo is ordinal 0 and the shared columns follow it, so Valor_Recibo lands at
            // ordinal 7 and is read as a double.
            return DB.Lista("SELECT PK_Recibo, " + Colunas + " FROM Recibo WHERE FK_Escola = @escola AND Ano = @ano ORDER BY PK_Recibo",
                r => new DTORecibo(r.GetInt32(0), r.GetInt32(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetString(5),
                    r.GetString(6), r.GetDouble(7), r.GetString(8), r.GetString(9), r.GetString(10)),
                ("@escola", idEscola), ("@ano", ano));
        }

        /// <summary>O número a dar ao próximo recibo: o maior número do ano mais um.</summary>
        public int GetUltimoNumeroRecibo(int idEscola, int ano)
        {
            // Numero_Recibo is text, so it is cast to an integer to make it compare as a number.
            // With "9" and "10" stored, the result is 11, not 10. A year with no receipts gives
            // COALESCE 0 + 1 = 1.
            return Convert.ToInt32(DB.Valor("SELECT COALESCE(MAX(CAST(Numero_Recibo AS INTEGER)), 0) + 1 FROM Recibo WHERE FK_Escola = @escola AND Ano = @ano",
                ("@escola", idEscola), ("@ano", ano)));
        }

        /// <summary>Se outro recibo (que não pkRecibo) do ano já tem este número.</summary>
        public bool CheckNumReciboJaExiste(int idEscola, int ano, int pkRecibo, string numero)
        {
            // The given number is trimmed before the comparison. Leaving out pkRecibo lets an
            // edited receipt keep its own number.
            return Convert.ToInt32(DB.Valor("SELECT COUNT(*) FROM Recibo WHERE FK_Escola = @escola AND Ano = @ano AND Numero_Recibo = @numero AND PK_Recibo <> @pk",
                ("@escola", idEscola), ("@ano", ano), ("@numero", numero.Trim()), ("@pk", pkRecibo))) > 0;
        }

        /// <summary>Cria o recibo (PK_Recibo 0) ou altera-o; devolve a sua chave.</summary>
        public int SaveRecibo(int idEscola, int ano, DTORecibo recibo, string logIP)
        {
            // The INSERT returns last_insert_rowid() and the UPDATE echoes @pk back, so both
            // branches give DB.Valor a key to return.
            string sql = recibo.PK_Recibo == 0
                ? "INSERT INTO Recibo (FK_Escola, Ano, " + Colunas + ") VALUES (@escola, @ano, @fornecedor, @numero, @data, @nif, @nome, @descricao, @valor, @forma, @cheque, @banco); SELECT last_insert_rowid()"
                : "UPDATE Recibo SET FK_Fornecedor = @fornecedor, Numero_Recibo = @numero, Data_Recibo = @data, NIF_Entidade = @nif, Nome_Entidade = @nome, Descricao_Recibo = @descricao, "
                  + "Valor_Recibo = @valor, Forma_Pagamento = @forma, Numero_Cheque = @cheque, Nome_Banco = @banco WHERE PK_Recibo = @pk AND FK_Escola = @escola AND Ano = @ano; SELECT @pk";
            // Null text fields are stored as empty strings. Both branches get the full parameter
            // set, even the parameters they don't use.
            return Convert.ToInt32(DB.Valor(sql, ("@escola", idEscola), ("@ano", ano), ("@pk", recibo.PK_Recibo), ("@fornecedor", recibo.FK_Fornecedor),
                ("@numero", recibo.Numero_Recibo ?? ""), ("@data", recibo.Data_Recibo ?? ""), ("@nif", recibo.NIF_Entidade ?? ""),
                ("@nome", recibo.Nome_Entidade ?? ""), ("@descricao", recibo.Descricao_Recibo ?? ""), ("@valor", recibo.Valor_Recibo),
                ("@forma", recibo.Forma_Pagamento ?? ""), ("@cheque", recibo.Numero_Cheque ?? ""), ("@banco", recibo.Nome_Banco ?? "")));
        }

        public void DeleteRecibo(int pkRecibo, int ano, string logIP)
        {
            // The receipt is matched by key and year, so a wrong year deletes nothing.
            DB.Valor("DELETE FROM Recibo WHERE PK_Recibo = @pk AND Ano = @ano", ("@pk", pkRecibo), ("@ano", ano));
        }
    }
}
