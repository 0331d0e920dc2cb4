using Core.DB.Interfaces;
using Core.Interfaces;
using Core.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Core.DB
{
    /// <summary>
    /// The base for data access. Derived classes supply GetDataTable, and every read helper here is
    /// built on it.
    /// </summary>
    public abstract class Recordset : IRecordset
    {
        /// <summary>
        /// Recupera o DataTable da query.
        /// </summary>
        public abstract DataTable GetDataTable(string query, object parameters = null);

        /// <summary>
        /// Recupera uma DataRow da query.
        /// </summary>
        public DataRow GetRow(string query, object parameters = null)
        {
            var dt = GetDataTable(query, parameters);
            // Only the first row is returned. Any further rows are ignored, and an empty result
            // gives null rather than throwing.
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>
        /// Recupera o valor da primeira linha e primeira coluna da query.
        /// </summary>
        public T GetValue<T>(string query, object parameters = null)
        {
            var dt = GetDataTable(query, parameters);
            if (dt.Rows.Count == 0 || dt.Columns.Count == 0)
                return default;

            var value = dt.Rows[0][0];
            // NULL and "no rows" both return default(T). For GetValue<int>, both a NULL and an
            // empty result give 0, so callers cannot tell them apart.
            return value == DBNull.Value ? default : (T)Extensions.DataRowExtensions.ConvertTo(value, typeof(T));
        }

        /// <summary>
        /// Conta registros com base na query informada.
        /// </summary>
        public int Count(string query, object parameters = null) => GetValue<int>(query, parameters);

        /// <summary>
        /// Recupera um Dictionary<TKey, TValue> da query.
        /// </summary>
        public Dictionary<TKey, TValue> Dictionary<TKey, TValue>(string query, object parameters = null)
        {
            var dt = GetDataTable(query, parameters);
            var dict = new Dictionary<TKey, TValue>();

            foreach (DataRow row in dt.Rows)
            {
                // The column check sits inside the loop, so an empty result returns an empty
                // dictionary even when it has fewer than two columns.
                if (dt.Columns.Count < 2)
                    throw new InvalidOperationException("A query deve retornar pelo menos duas colunas para Dictionary<TKey, TValue>.");

                var keyValue = row[0];
                var valueValue = row[1];

                // A row whose key or value is NULL is skipped entirely.
                if (keyValue != DBNull.Value && valueValue != DBNull.Value)
                {
                    TKey key = (TKey)Extensions.DataRowExtensions.ConvertTo(keyValue, typeof(TKey));
                    TValue value = (TValue)Extensions.DataRowExtensions.ConvertTo(valueValue, typeof(TValue));
                    // The indexer is used instead of Add, so a duplicate key does not throw. The
                    // last row with that key wins, e.g. rows (1,'a'),(1,'b') give {1:'b'}.
                    dict[key] = value;
                }
            }

            return dict;
        }

        /// <summary>
        /// Recupera as DataRows da query.
        /// </summary>
        public IEnumerable<T> GetRows<T>(string query, object parameters = null)
            where T : IEntity, new()
        {
            var dt = GetDataTable(query, parameters);
            var list = new List<T>();
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (DataRow row in dt.Rows)
            {
                var item = new T();

                foreach (var prop in properties)
                {
                    // Properties are matched to columns by property name only. Column attributes
                    // are not consulted here, unlike in Select.
                    if (!dt.Columns.Contains(prop.Name))
                        continue;

                    var value = row[prop.Name];
                    // A NULL value leaves the property at its default from new T().
                    if (value == DBNull.Value)
                        continue;

                    // Convert.ChangeType throws when a column value cannot convert to the property
                    // type, which aborts the whole call.
                    prop.SetValue(item, Extensions.DataRowExtensions.ConvertTo(value, prop.PropertyType));
                }

                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Recupera as DataRows da query.
        /// </summary>
        public IEnumerable<DataRow> GetRows(string query, object parameters = null) => throw new NotImplementedException();

        /// <summary>
        /// Verifica se um registro existe com base na query fornecida.
        /// </summary>
        public bool Exists(string query, object parameters = null) => throw new NotImplementedException();

        /// <summary>
        /// Executa uma expressão SQL que retorna o número de registros afetados.
        /// </summary>
        public virtual Task<int> Execute(string query, object parameters = null) => throw new NotImplementedException("Execute is not implemented.");

        /// <summary>
        /// Atualiza um ou mais registros com base nos valores do modelo.
        /// </summary>
        public void Update<T>(T model, Expression<Func<T, bool>> predicate = null)
            where T : IEntity, new() => throw new NotImplementedException();

        /// <summary>
        /// Exclui registros com base em uma expressão de filtro.
        /// </summary>
        public void Delete<T>(Expression<Func<T, bool>> predicate)
            where T : IEntity, new() => throw new NotImplementedException();

        /// <summary>
        /// Exclui um registro com base em uma instância passada.
        /// </summary>
        public void Delete<T>(T model)
            where T : IEntity, new() => throw new NotImplementedException();

        /// <summary>
        /// Retorna os registros de uma tabela de acordo com a expressão fornecida e aplica o limite máximo de registros retornados.
        /// Esse método gera a consulta SQL com base no tipo <typeparamref name="T"/> e no predicado.
        /// </summary>
        public IEnumerable<T> Select<T>(Expression<Func<T, bool>> predicate = null, int top = 0)
            where T : ITableModel, new()
        {
            var table = Attributes.GetAttribute<System.ComponentModel.DataAnnotations.Schema.TableAttribute>(typeof(T))
                ?? throw new NotImplementedException("Table attribute not implemented");

            // With a predicate, the SQL comes entirely from ToSelect; the table name above is used
            // only for the unfiltered SELECT *.
            var query = predicate?.ToSelect() ?? $"SELECT * FROM [{table.Name}]";

            var dt = GetDataTable(query);
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (DataRow row in dt.Rows.Cast<DataRow>().Take(top > 0 ? top : dt.Rows.Count))
            {
                T instance = new T();

                foreach (var prop in props)
                {
                    var column = prop.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>();
                    // A ColumnAttribute with a non-blank Name overrides the property name. A blank
                    // or missing one falls back to the property name.
                    string columnName = column != null && !string.IsNullOrWhiteSpace(column.Name) ? column.Name : prop.Name;

                    if (dt.Columns.Contains(columnName))
                    {
                        object value = row[columnName];
                        // A NULL column leaves the property at whatever value new T() gave it.
                        if (value != DBNull.Value)
                        {
                            prop.SetValue(instance, Extensions.DataRowExtensions.ConvertTo(value, prop.PropertyType));
                        }
                    }
                }

                // This is an iterator, so nothing runs, including the TableAttribute check and the
                // query, until the result is first enumerated. Each enumeration runs the query
                // again.
                yield return instance;
            }
        }

        /// <summary>
        /// Recupera o QueryExpression da última query executada.
        /// </summary>
        public (string ConnectionString, string Query, object Parameters) LastQuery { get; protected set; }
    }
}
