/*
 * Unit tests pin the database layer's helpers that need no server: mapping DataTable rows to
 * models, round trips through bytes, XML, GZip and Base64, JSON export, script result records,
 * dialect function rewriting and inlining of parameters into SQL text. Items() builds a fresh
 * two-row table on every call, so no test sees another test's changes.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Text;
using System.Text.Json;
using Core;
using Core.DB;
using Core.DB.Enums;
using Core.DB.Extensions;
using Core.DB.Interfaces;
using Core.DB.Models;
using Core.DB.SqlServer;
using Core.DB.SqlServer.Models;
using Core.Enums;
using Core.Interfaces;
using Core.Security;
using ScriptType = Core.DB.Enums.ScriptType;
using Newtonsoft.Json.Linq;

namespace Tests;

/// <summary>
/// Price reads the U_PRICE column through its Column attribute, while Code and Qty match their
/// column names directly.
/// </summary>
public class Item
{
    [Column("U_PRICE")] public decimal Price { get; set; }
    public string Code { get; set; }
    public int? Qty { get; set; }
}

public interface IShopScripts : IScriptData
{
}

/// <summary>
/// Implements the member-less IShopScripts so GetScripts has a class to create; RecordSet hands
/// back the constructor argument, so the test can check which object was passed in.
/// </summary>
public class ShopScripts(RecordSet rs) : IShopScripts
{
    public RecordSet RecordSet => rs;
    public bool Persist => false;
    public GatewayFlags ScriptFlags => GatewayFlags.Select;
    public string Gid => "shop";
    public string Script => "SELECT * FROM shop";
    public object Parameters => null;
    public int PageIndex => 0;
    public int PageSize => 0;
}

public class CoreDBTests
{
    /// <summary>
    /// U_PRICE holds double and Qty holds long, so mapping to Item's decimal and int? needs
    /// conversion, and row B's DBNull Qty exercises the null path.
    /// </summary>
    private static DataTable Items()
    {
        var dt = new DataTable("items");
        dt.Columns.Add("Code", typeof(string));
        dt.Columns.Add("U_PRICE", typeof(double));
        dt.Columns.Add("Qty", typeof(long));
        dt.Rows.Add("A", 1.5, 2L);
        dt.Rows.Add("B", 2.0, DBNull.Value);
        return dt;
    }

    [Fact]
    public void RowsAndTablesMapToModels()
    {
        var items = Items().ToModel<Item>();
        Assert.Equal(("A", 1.5m, (int?)2), (items[0].Code, items[0].Price, items[0].Qty));
        Assert.Null(items[1].Qty);
        Assert.Equal("B", Items().Rows[1].ToModel<Item>().Code);
    }

    [Fact]
    public async Task BytesLoadAndJson()
    {
        var back = new DataTable();
        // ToBytes with no argument and FromBytes round-trip the table and keep U_PRICE typed as
        // double.
        await back.FromBytes(await Items().ToBytes());
        Assert.Equal(2, back.Rows.Count);
        Assert.Equal(typeof(double), back.Columns["U_PRICE"]!.DataType);

        var xml = await Items().ToBytes(false);
        var fromXml = new DataTable();
        // Load accepts the bytes from ToBytes(false) directly and returns a value whose length is
        // 32 here.
        Assert.Equal(32, (await fromXml.Load(xml)).Length);
        Assert.Equal("A", fromXml.Rows[0]["Code"]);

        var base64 = Encoding.UTF8.GetBytes(Convert.ToBase64String(await Compress.GZip(xml, false)));
        var fromZip = new DataTable();
        // The true argument makes Load decompress after decoding the Base64 text; Compress.GZip
        // with false is the compressing direction.
        await fromZip.Load(base64, true);
        Assert.Equal("B", fromZip.Rows[1]["Code"]);

        var fromStream = new DataTable();
        await fromStream.Load(new MemoryStream(Encoding.UTF8.GetBytes(Convert.ToBase64String(xml))));
        Assert.Equal(2, fromStream.Rows.Count);

        // The map sends U_PRICE to Price and the schema types Price as a number, so the first
        // object's Price reads as 1.5.
        var json = JArray.Parse(Items().ToJson(new() { ["KEY"] = "Code", ["Price"] = "U_PRICE" },
            JObject.Parse("{\"properties\":{\"Price\":{\"type\":\"number\"}}}")));
        Assert.Equal(1.5m, (decimal)json[0]["Price"]!);
    }

#pragma warning disable CS0618
    private class StoredScript : IScriptParam
    {
        public string Gid => "g1";
        public ScriptType ScriptType => ScriptType.Query;
        public string Script => "SELECT 1";
        public object Parameters => null;
    }

    [Fact]
    public void ScriptResultsReadBackTheirTable()
    {
        var result = ScriptParamHelper.SetResult(new StoredScript(), Items());
        Assert.Equal(("g1", 2), (result.Gid, result.RowsCount));
        Assert.Equal(new object[] { "A", "B" }, result.GetResult().Rows.Cast<DataRow>().Select(r => r["Code"]));

        var data = new ScriptParamData();
        // AddParameters inlines @N as 'x' in MsSql form, and the Gid is then the MD5 of that
        // inlined text; SetResult later switches the Insert type to Result and records two rows.
        data.AddParameters(Core.DB.Enums.DbType.MsSql, ScriptType.Insert, "SELECT * FROM t WHERE n = @N", new { N = "x" });
        Assert.Equal("SELECT * FROM t WHERE n = 'x'", data.ScriptString);
        Assert.Equal(Hash.Md5(data.ScriptString), data.Gid);
        data.SetResult(Items());
        Assert.Equal((ScriptType.Result, 2), (data.ScriptType, data.Rows));
        Assert.Equal(typeof(double), data.GetResult().Columns["U_PRICE"]!.DataType);
        Assert.Equal(1.5, data.GetResult().Rows[0]["U_PRICE"]);
    }
#pragma warning restore CS0618

    [Fact]
    public void GetScriptsCreatesTheCallersClass()
    {
        // No statement runs through this client; it only has to exist so it can be handed to
        // GetScripts.
        var rs = new MsSqlClient(new LoginData { Server = "localhost", Username = "u", Password = "p" });
        var scripts = SqlScriptsHelper.GetScripts<IShopScripts>(rs);
        Assert.Same(rs, Assert.IsType<ShopScripts>(scripts).RecordSet);
    }

    [Fact]
    public void FixFunctionsMapsToEachDialect()
    {
        // Each dialect rewrites the other's names: MsSql turns IFNULL and LENGTH into ISNULL and
        // LEN, and Hana does the reverse.
        Assert.Equal("SELECT ISNULL(a,0), LEN(c) FROM t", new QueryFormatter(Core.DB.Enums.DbType.MsSql).FixFunctions("SELECT IFNULL(a,0), LENGTH(c) FROM t"));
        Assert.Equal("SELECT IFNULL(a,0), LENGTH(c) FROM t", new QueryFormatter(Core.DB.Enums.DbType.Hana).FixFunctions("SELECT ISNULL(a,0), LEN(c) FROM t"));
    }

    [Fact]
    public void ConnTypeDatabaseType()
    {
        Assert.Equal(ConnType.MsSql, ConnType.AdoMssql.GetDatabaseType());
        Assert.Equal(ConnType.Hana, ConnType.SboHana.GetDatabaseType());
        Assert.Equal(ConnType.MsSql, ConnType.Sbo.GetDatabaseType());
        // A ConnType of zero comes back unchanged.
        Assert.Equal((ConnType)0, ((ConnType)0).GetDatabaseType());
    }

    [Fact]
    public void QueryFormatterReplacesParameters()
    {
        var fm = new QueryFormatter(Core.DB.Enums.DbType.MsSql);
        const string sql = "SELECT * FROM t WHERE name = @Name AND id IN (@Ids)";
        // The quote in O'Neil is doubled and the array expands to a comma-separated list; all four
        // parameter sources below must give this same text.
        const string expected = "SELECT * FROM t WHERE name = 'O''Neil' AND id IN (1, 2)";
        Assert.Equal(expected, fm.Format(sql, new { Name = "O'Neil", Ids = new[] { 1, 2 } }));
        Assert.Equal(expected, fm.Format(sql, new Dictionary<string, object> { ["Name"] = "O'Neil", ["Ids"] = new List<int> { 1, 2 } }));
        Assert.Equal(expected, fm.Format(sql, JObject.Parse("{\"Name\":\"O'Neil\",\"Ids\":[1,2]}")));
        Assert.Equal(expected, fm.Format(sql, JsonDocument.Parse("{\"Name\":\"O'Neil\",\"Ids\":[1,2]}").RootElement));
        // FormatCount replaces the select list with COUNT(*) and inlines parameters; for lowercase
        // input only the SELECT keyword is uppercased and the lowercase from is kept, as the next
        // line shows.
        Assert.Equal("SELECT COUNT(*) FROM t WHERE x = 1", fm.FormatCount("SELECT a, b FROM t WHERE x = @X", new { X = 1 }));
        Assert.Equal("SELECT COUNT(*) from t", fm.FormatCount("select a from t", null));
    }
}
