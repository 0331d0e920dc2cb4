/*
 * Runs SQL Server queries for the RecordSet base through one SqlConnection. Each call passes the
 * query and parameters through QueryFormatter's Format and then FixFunctions, and stores both
 * texts in _lastQuery. Only then does it open the connection, run the query and close the
 * connection in a finally block.
 */
using Core.DB.Enums;
using Core.DB.Interfaces;
using Core.DB.Models;
using Microsoft.Data.SqlClient;
using System.Data;
using DbType = Core.DB.Enums.DbType;
namespace Core.DB.SqlServer;
public class MsSqlClient : RecordSet
{
    private readonly SqlConnection _conn;
    private readonly QueryFormatter _queryFormatter;
    public MsSqlClient(ILoginData login, SqlConnection? conn = null)
    {
        // A connection passed in is used as given; otherwise one is built from the login's
        // connection string, and the login is not kept.
        _conn = conn ?? new(login.GetStringConnection());
        _queryFormatter = new QueryFormatter(DbType.MsSql);
    }
    public override DbType DbType => DbType.MsSql;
    private string FixQuery(string query, object? parameters = null)
    {
        string sqlQuery = _queryFormatter.Format(query, parameters);
        sqlQuery = _queryFormatter.FixFunctions(sqlQuery);
        // Set before the connection opens, so the last query is recorded even when opening or
        // running fails.
        _lastQuery = new QueryParamData { ScriptString = sqlQuery, Script = query, Parameters = parameters };
        return sqlQuery;
    }
    public override DataTable GetDataTable(string query, object? parameters = null)
    {
        query = FixQuery(query, parameters);
        try
        {
            var dataTable = new DataTable();
            _conn.Open();
            using (var adapter = new SqlDataAdapter(query, _conn))
            {
                // The connection is already open, so Fill leaves it open; the finally below closes
                // it whether Fill succeeds or throws.
                adapter.Fill(dataTable);
                return dataTable;
            }
        }
        finally
        {
            _conn.Close();
        }
    }
    public override async Task<int> Execute(string query, object? parameters = null)
    {
        query = FixQuery(query, parameters);
        try
        {
            await using SqlCommand comm = new(query, _conn);
            await _conn.OpenAsync();
            // Returns the affected-row count that ExecuteNonQueryAsync reports.
            return await comm.ExecuteNonQueryAsync();
        }
        finally
        {
            await _conn.CloseAsync();
        }
    }
}
