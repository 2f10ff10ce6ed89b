/*
 * Replacement for the SubSonic query builder and record base that DALContab's DB and table
 * classes use: a table and its columns; Select/From/InnerJoin/Where/And/IsEqualTo/IsNotEqualTo/
 * IsGreaterThan/IsGreaterThanOrEqualTo/OrderAsc/OrderDesc rendered as SQL with parameters and run
 * on the connection the caller hands in (a "TOP n " prefix on a selected column asks for the first
 * n rows and becomes LIMIT n); and one row of a table loaded by its primary key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace SubSonic
{
    public class TableSchema
    {
        public class Table
        {
            public Table(string name) { Name = name; }
            public string Name { get; }
        }

        public class TableColumn
        {
            public TableColumn(Table table, string columnName) { Table = table; ColumnName = columnName; }
            public Table Table { get; }
            public string ColumnName { get; }
            public string QualifiedName => Table.Name + "." + ColumnName;
        }
    }

    public class SqlQuery
    {
        private readonly Func<DbConnection> _ligacao;
        private readonly List<string> _colunas = new List<string>();
        private readonly StringBuilder _origem = new StringBuilder();
        private readonly List<string> _condicoes = new List<string>();
        private readonly List<object> _valores = new List<object>();
        private readonly List<string> _ordem = new List<string>();
        private int? _limite;

        /// <summary>
        /// Unlike SubSonic, which takes its connection from a configured data provider, this stub
        /// calls the given factory for a new connection each time ExecuteDataSet runs, and disposes
        /// of that connection afterwards.
        /// </summary>
        public SqlQuery(Func<DbConnection> ligacao, params string[] colunas)
        {
            _ligacao = ligacao;
            foreach (var c in colunas)
            {
                var coluna = c.Trim();
                if (coluna.StartsWith("TOP ", StringComparison.OrdinalIgnoreCase))
                {
                    var partes = coluna.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    _limite = int.Parse(partes[1]);
                    coluna = partes[2];
                }
                _colunas.Add(coluna);
            }
        }

        public SqlQuery From(TableSchema.Table tabela) { _origem.Append(tabela.Name); return this; }

        public SqlQuery InnerJoin(TableSchema.TableColumn de, TableSchema.TableColumn para)
        {
            _origem.Append(" INNER JOIN ").Append(de.Table.Name).Append(" ON ").Append(de.QualifiedName).Append(" = ").Append(para.QualifiedName);
            return this;
        }

        public Constraint Where(string coluna) { return new Constraint(this, coluna); }

        public Constraint And(string coluna) { return new Constraint(this, coluna); }

        public SqlQuery OrderAsc(params string[] colunas) { _ordem.AddRange(colunas); return this; }

        public SqlQuery OrderDesc(params string[] colunas) { _ordem.AddRange(colunas.Select(c => c + " DESC")); return this; }

        internal SqlQuery Condicao(string coluna, string operador, object valor)
        {
            _condicoes.Add(coluna + " " + operador + " @p" + _valores.Count);
            _valores.Add(valor ?? DBNull.Value);
            return this;
        }

        public string BuildSqlStatement()
        {
            var sql = new StringBuilder("SELECT ").Append(_colunas.Count == 0 ? "*" : string.Join(", ", _colunas)).Append(" FROM ").Append(_origem);
            if (_condicoes.Count > 0) sql.Append(" WHERE ").Append(string.Join(" AND ", _condicoes));
            if (_ordem.Count > 0) sql.Append(" ORDER BY ").Append(string.Join(", ", _ordem));
            // The stub places the row limit as LIMIT at the end of the statement, whereas
            // SubSonic's SQL Server generator writes TOP n right after SELECT.
            if (_limite.HasValue) sql.Append(" LIMIT ").Append(_limite.Value);
            return sql.ToString();
        }

        public DataSet ExecuteDataSet()
        {
            using (var ligacao = _ligacao())
            using (var comando = ligacao.CreateCommand())
            {
                comando.CommandText = BuildSqlStatement();
                for (int i = 0; i < _valores.Count; i++)
                {
                    var p = comando.CreateParameter();
                    p.ParameterName = "@p" + i;
                    // A date is given as its day, the form the tables keep dates in.
                    p.Value = _valores[i] is DateTime dia ? dia.ToString("yyyy-MM-dd") : _valores[i];
                    comando.Parameters.Add(p);
                }
                var ds = new DataSet();
                var tabela = new DataTable();
                using (var r = comando.ExecuteReader()) tabela.Load(r);
                ds.Tables.Add(tabela);
                return ds;
            }
        }
    }

    public class Constraint
    {
        private readonly SqlQuery _consulta;
        private readonly string _coluna;

        internal Constraint(SqlQuery consulta, string coluna) { _consulta = consulta; _coluna = coluna; }

        public SqlQuery IsEqualTo(object valor) { return _consulta.Condicao(_coluna, "=", valor); }

        public SqlQuery IsNotEqualTo(object valor) { return _consulta.Condicao(_coluna, "<>", valor); }

        public SqlQuery IsGreaterThan(object valor) { return _consulta.Condicao(_coluna, ">", valor); }

        public SqlQuery IsGreaterThanOrEqualTo(object valor) { return _consulta.Condicao(_coluna, ">=", valor); }
    }

    /// <summary>One row of a table, read by its primary key; IsNew when there is no such row.</summary>
    public abstract class RecordBase
    {
        private readonly Dictionary<string, object> _valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        protected RecordBase(Func<DbConnection> ligacao, TableSchema.Table tabela, string chave, object valor)
        {
            using (var l = ligacao())
            using (var comando = l.CreateCommand())
            {
                comando.CommandText = "SELECT * FROM " + tabela.Name + " WHERE " + chave + " = @p0";
                var p = comando.CreateParameter();
                p.ParameterName = "@p0";
                p.Value = valor;
                comando.Parameters.Add(p);
                using (var r = comando.ExecuteReader())
                {
                    if (r.Read())
                        for (int i = 0; i < r.FieldCount; i++) _valores[r.GetName(i)] = r.GetValue(i);
                }
            }
        }

        public bool IsNew => _valores.Count == 0;

        /// <summary>The column's value, or null when it is null or the row was not found.</summary>
        protected object Valor(string coluna)
        {
            object v;
            return _valores.TryGetValue(coluna, out v) && v != DBNull.Value ? v : null;
        }
    }
}
