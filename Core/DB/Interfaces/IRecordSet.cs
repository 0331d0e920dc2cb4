/*
 * Declares a disposable database access contract. Queries take SQL text with an optional
 * parameters object, or an IScriptData, and return counts, existence checks, DataTables, rows,
 * typed entities or scalars. The two Execute overloads are the only asynchronous members, each
 * returning a Task<int>. Typed Update, Delete and Select filter IEntity or ITableModel types
 * through expression predicates, and LastQuery exposes an IScriptData that may be null.
 */
using Core.DB.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Core.DB.Interfaces;

public interface IRecordSet : IDisposable
{
    Core.DB.Enums.DbType DbType { get; }
    Core.Interfaces.IScriptData? LastQuery { get; }
    int Count(string query, object? parameters = null);
    bool Exists(string query, object? parameters = null);
    bool Exists(Core.Interfaces.IScriptData queryScriptParam);
    Task<int> Execute(string query, object? parameters = null);
    Task<int> Execute(Core.Interfaces.IScriptData queryScriptParam);
    DataTable GetDataTable(string query, object? parameters = null);
    DataTable GetDataTable(Core.Interfaces.IScriptData scriptParam);
    DataRow GetRow(string query, object? parameters = null);
    T GetValue<T>(string query, object? parameters = null);
    Dictionary<TKey, TValue> Dictionary<TKey, TValue>(string query, object? parameters = null);
    IEnumerable<T> GetRows<T>(string query, object? parameters = null) where T : IEntity, new();
    IEnumerable<DataRow> GetRows(string query, object? parameters = null);
    void Update<T>(T model, Expression<Func<T, bool>>? predicate = null) where T : IEntity, new();
    void Delete<T>(Expression<Func<T, bool>> predicate) where T : IEntity, new();
    void Delete<T>(T model) where T : IEntity, new();
    IEnumerable<T> Select<T>(Expression<Func<T, bool>>? predicate = null, int top = 0) where T : ITableModel, new();
}
