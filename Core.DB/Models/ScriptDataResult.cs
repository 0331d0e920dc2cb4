using Core.DB.Extensions;
using Core.Interfaces;
using System.Data;

namespace Core.DB.Models;

/// <summary>
/// Crie a sua própria classe a partir da interface
/// </summary>
[Obsolete("Crie a sua própria classe a partir da interface")]
internal class ScriptDataResult : IScriptDataResult
{

    public string Gid { get; set; }

    public string Lid { get; set; }

    /// <summary>
    /// Get-only with no initializer, so this and the last five properties always keep their
    /// defaults: false, 0 or null.
    /// </summary>
    public bool IsCompressed { get; }

    public byte[] Result { get; set; }

    /// <summary>
    /// Keeps the table, named after Gid, as XML with its schema.
    /// </summary>
    public void SetResult(DataTable dt)
    {
        RowsCount = dt.Rows.Count;
        Result = dt.ToResult(Gid);
    }

    public DataTable GetResult() => DataTableExtension.FromResult(Result);

    public int RowsCount { get; set; }

    public bool HasPage { get; }
    public int PageIndex { get; }
    public string NextPage { get; }
    public bool Error { get; }
    public string ErrorMessage { get; }
}
