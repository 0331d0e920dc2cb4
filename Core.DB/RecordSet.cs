/*
 * Gives database access classes a shared set of read and write helpers built on one abstract query
 * method. Every read helper calls GetDataTable and shapes the rows into a single row, a scalar, a
 * dictionary or objects filled by reflection. The write helpers build SQL through
 * SqlExpressionBuilder and run it through Execute, which subclasses must override. Subclasses also
 * supply DbType and may set _lastQuery behind LastQuery.
 */
namespace Core.DB;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Core.DB.Enums;
using Core.DB.Interfaces;
using Core.Interfaces;
using Core.Resources;
using Core.Security;

public abstract class RecordSet : IRecordSet {

    public abstract DataTable GetDataTable(string query, object parameters = null);

    public virtual DataTable GetDataTable(IScriptData scriptParam)  {
		return GetDataTable(scriptParam.Script, scriptParam.Parameters);
	}

	public DataRow GetRow(string query, object parameters = null) {
		var dt = GetDataTable(query, parameters);
		return dt.Rows.Count > 0 ? dt.Rows[0] : null;
	}

	public T GetValue<T>(string query, object parameters = null) {
		var dt = GetDataTable(query, parameters);
		// An empty result, or one with no columns, gives default(T), so Count returns 0 when no
		// rows come back.
		if (dt.Rows.Count == 0 || dt.Columns.Count == 0)
			return default;

		var value = dt.Rows[0][0];
		if (value == DBNull.Value)
			return default;

		return (T)Extensions.DataRowExtensions.ConvertTo(value, typeof(T));
	}
	
	public int Count(string query, object parameters = null) {
		return GetValue<int>(query, parameters);
	}

	public Dictionary<TKey, TValue> Dictionary<TKey, TValue>(string query, object parameters = null) {
		DataTable dt = GetDataTable(query, parameters);
		var result = new Dictionary<TKey, TValue>();

		foreach (DataRow row in dt.Rows) {
			// The column check runs inside the loop, so a one-column query that returns no rows
			// gives an empty dictionary instead of throwing.
			if (dt.Columns.Count < 2)
				throw new InvalidOperationException("A query deve retornar pelo menos duas colunas para Dictionary<TKey, TValue>.");

			var keyObj = row[0];
			var valueObj = row[1];

			// Rows with a null key or value are skipped. A repeated key overwrites the earlier
			// value, so the last row wins.
			if (keyObj == DBNull.Value || valueObj == DBNull.Value)
				continue;

			TKey key = (TKey)Extensions.DataRowExtensions.ConvertTo(keyObj, typeof(TKey));
			TValue value = (TValue)Extensions.DataRowExtensions.ConvertTo(valueObj, typeof(TValue));
			
			result[key] = value;
		}

		return result;
	}

	public IEnumerable<T> GetRows<T>(string query, object parameters = null) where T : IEntity, new() {
		DataTable dt = GetDataTable(query, parameters);

		List<T> result = new List<T>();
		PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

		foreach (DataRow row in dt.Rows) {
			T obj = new T();
			foreach (var prop in props) {
				// Columns are matched by their Column name, as in Select.
				var columnName = Extensions.DataRowExtensions.GetColumnName(prop);
				// Properties with no matching column, or with a DBNull value, keep whatever the
				// parameterless constructor gave them.
				if (!dt.Columns.Contains(columnName))
					continue;

				object value = row[columnName];
				if (value == DBNull.Value)
					continue;

				prop.SetValue(obj, Extensions.DataRowExtensions.ConvertTo(value, prop.PropertyType));
			}
			result.Add(obj);
		}

		return result;
	}

	public IEnumerable<DataRow> GetRows(string query, object parameters = null) {
		return GetDataTable(query, parameters).Rows.Cast<DataRow>();
	}

	public bool Exists(string query, object parameters = null) {
		return GetRow(query, parameters) != null;
	}

	public bool Exists(IScriptData queryScriptParam)
		=> Exists(queryScriptParam.Script, queryScriptParam.Parameters);

	public virtual Task<int> Execute(string query, object parameters = null) {
		throw new NotImplementedException("Execute is not implemented.");
	}

	public Task<int> Execute(IScriptData queryScriptParam)
		=> Execute(queryScriptParam.Script, queryScriptParam.Parameters);

	/// <summary>
	/// The model's values go as parameters; with no predicate, the row is found by its [Key] columns.
	/// </summary>
	public void Update<T>(T model, Expression<Func<T, bool>> predicate = null) where T : IEntity, new() {
		// The task is waited on synchronously, so Update blocks until Execute finishes. A null
		// predicate is allowed because ToUpdate is an extension method that handles null.
		Execute(predicate.ToUpdate(), model).GetAwaiter().GetResult();
	}

	public void Delete<T>(Expression<Func<T, bool>> predicate) where T : IEntity, new() {
		Execute(predicate.ToDelete()).GetAwaiter().GetResult();
	}

	public void Delete<T>(T model) where T : IEntity, new() {
		// A null expression makes ToDelete match on the [Key] columns, whose @parameters are read
		// from model.
		Execute(SqlExpressionBuilder.ToDelete<T>(null), model).GetAwaiter().GetResult();
	}

	public IEnumerable<T> Select<T>(Expression<Func<T, bool>> predicate = null, int top = 0) where T : ITableModel, new() {
		// Select is an iterator, so this attribute check and the query run only when enumeration
		// starts, and again for each new enumeration.
		var table = Attributes.GetAttribute<System.ComponentModel.DataAnnotations.Schema.TableAttribute>(typeof(T)) ?? throw new NotImplementedException("Table attribute not implemented");

		// The predicate path takes its table name from ToSelect, which does not bracket it; only
		// the unfiltered query is bracketed. A top above 0 keeps at most that many rows.
		var sql = predicate?.ToSelect() ?? $"SELECT * FROM [{table.Name}]";

		DataTable dt = GetDataTable(sql);

		var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

		// With top 5 and 3 rows, Take(5) yields 3 rows; with top 0, all rows are yielded.
		foreach (DataRow row in dt.Rows.Cast<DataRow>().Take(top > 0 ? top : dt.Rows.Count)) {
			var obj = new T();
			foreach (var prop in props) {
				var colAttr = prop.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>();
				// A Column attribute with a blank name falls back to the property name.
				var columnName = colAttr?.Name is null || string.IsNullOrWhiteSpace(colAttr.Name) ? prop.Name : colAttr.Name;

				if (!dt.Columns.Contains(columnName))
					continue;

				var value = row[columnName];
				if (value == DBNull.Value)
					continue;

				prop.SetValue(obj, Extensions.DataRowExtensions.ConvertTo(value, prop.PropertyType));
			}

			yield return obj;
		}
	}

	/// <summary>
	/// Throws unless a subclass overrides it.
	/// </summary>
	public virtual Enums.DbType DbType => throw new ArgumentException("Database Type is not defined");

    public IScriptData LastQuery => _lastQuery;
    protected IScriptData _lastQuery = null;

	public virtual void Dispose() {
	}
}
