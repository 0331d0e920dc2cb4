/*
 * Integration tests run MsSqlClient against a TdsServer on this machine, so real SQL text,
 * parameters and logins travel over TDS. IClassFixture shares one StandIn across the class, and
 * Products() drops and recreates the table with the same three rows at the start of each test.
 * xUnit runs the tests of one class one after another by default, so no test rebuilds the table
 * under another.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using Core.DB.Interfaces;
using Core.DB.Models;
using Core.DB.SqlServer;
using Core.DB.SqlServer.Models;
using Microsoft.Data.SqlClient;
using SqlServer;

namespace Tests;

[Table("Products")]
public class Product : IEntity
{
    /// <summary>
    /// Key marks Id as the column Update and Delete match on when no predicate is given; U_PRICE
    /// maps to Price as in the table.
    /// </summary>
    [Key] public long Id { get; set; }
    public string Name { get; set; }
    [Column("U_PRICE")] public double Price { get; set; }
    public long? Stock { get; set; }
}

/// <summary>
/// Maps to the same table but has no Key, which Update and Delete refuse.
/// </summary>
[Table("Products")]
public class Unkeyed : IEntity
{
    public string Name { get; set; }
}

/// <summary>
/// Starts the SQL Server stand-in on a free port of this machine, on a new SQLite file.
/// </summary>
public sealed class StandIn : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose the port; the chosen number is read from Server.Port each time
    /// a client is built.
    /// </summary>
    public readonly TdsServer Server = new(0, "sa", "Secret123", Path.GetTempFileName());

    /// <summary>
    /// The password can be overridden to produce a failed login.
    /// </summary>
    public MsSqlClient Client(string password = "Secret123") =>
        new(new LoginData { Server = "127.0.0.1", Port = Server.Port, Database = "shop", Username = "sa", Password = password });

    public void Dispose() => Server.Dispose();
}

public class MsSqlClientTests(StandIn standIn) : IClassFixture<StandIn>
{
    private async Task<MsSqlClient> Products()
    {
        var client = standIn.Client();
        await client.Execute("DROP TABLE IF EXISTS Products; CREATE TABLE Products (Id bigint PRIMARY KEY, Name nvarchar(50), U_PRICE float, Stock bigint)");
        // Execute returns the affected row count, 1 here; the quote in O'Brien must survive
        // inlining, and Coffee's NULL Stock feeds the null tests.
        Assert.Equal(1, await client.Execute("INSERT INTO Products (Id, Name, U_PRICE, Stock) VALUES (@Id, @Name, @Price, @Stock)", new { Id = 1, Name = "O'Brien tea", Price = 2.5, Stock = 10 }));
        await client.Execute("INSERT INTO Products (Id, Name, U_PRICE, Stock) VALUES (@Id, @Name, @Price, @Stock)", new { Id = 2, Name = "Coffee", Price = 7.25, Stock = (int?)null });
        await client.Execute("INSERT INTO Products (Id, Name, U_PRICE, Stock) VALUES (@Id, @Name, @Price, @Stock)", new { Id = 3, Name = "Cocoa", Price = 4.0, Stock = 3 });
        return client;
    }

    [Fact]
    public async Task ExecuteAndGetDataTableRoundTrip()
    {
        using var client = await Products();
        var table = client.GetDataTable("SELECT Name, U_PRICE, Stock FROM Products WHERE Name = @Name", new { Name = "O'Brien tea" });
        var row = Assert.Single(table.Rows.Cast<System.Data.DataRow>());
        Assert.Equal(("O'Brien tea", 2.5, 10L), (row["Name"], row["U_PRICE"], row["Stock"]));
        var last = Assert.IsType<QueryParamData>(client.LastQuery);
        // LastQuery keeps the statement with its parameters already inlined and the quote doubled.
        Assert.Equal("SELECT Name, U_PRICE, Stock FROM Products WHERE Name = 'O''Brien tea'", last.ScriptString);
        Assert.Equal(3, client.Count("SELECT COUNT(*) FROM Products"));
    }

    [Fact]
    public async Task SelectMapsRowsToTheModel()
    {
        // A comma-decimal culture leaves the numbers in the SQL as they are.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        using var client = await Products();
        Assert.Equal(new[] { "O'Brien tea", "Coffee", "Cocoa" }, client.Select<Product>().Select(p => p.Name));
        // Only Coffee's 7.25 exceeds 4.5; the null comparisons below match Coffee alone and then
        // the other two.
        var coffee = Assert.Single(client.Select<Product>(p => p.Price > 4.5));
        Assert.Equal((2L, "Coffee", 7.25, (long?)null), (coffee.Id, coffee.Name, coffee.Price, coffee.Stock));
        Assert.Equal("Coffee", Assert.Single(client.Select<Product>(p => p.Stock == null)).Name);
        Assert.Equal(2, client.Select<Product>(p => p.Stock != null).Count());
    }

    [Fact]
    public async Task FunctionsRunOnTheServer()
    {
        using var client = await Products();
        var row = client.GetRow("SELECT ISNULL(Stock, 0) AS Stock, LEN(Name) AS Size FROM Products WHERE Id = 2");
        // ISNULL turns Coffee's NULL Stock into 0 and LEN of "Coffee" is 6; both come back as
        // long.
        Assert.Equal((0L, 6L), (row["Stock"], row["Size"]));
    }

    [Fact]
    public async Task ErrorsAndWrongPasswordsRaiseSqlException()
    {
        using var client = await Products();
        Assert.Throws<SqlException>(() => client.GetDataTable("SELECT Missing FROM Products"));
        using var intruder = standIn.Client("wrong");
        // 18456 is the error number SQL Server reports for a failed login.
        Assert.Equal(18456, Assert.Throws<SqlException>(() => intruder.GetDataTable("SELECT 1")).Number);
    }

    [Fact]
    public async Task ReadsHonourRowsNullsColumnsAndTop()
    {
        using var client = await Products();
        Assert.True(client.Exists("SELECT * FROM Products WHERE Name = @Name", new { Name = "Cocoa" }));
        Assert.False(client.Exists("SELECT * FROM Products WHERE Name = @Name", new { Name = "Milk" }));
        Assert.Equal(new object[] { "Coffee", "Cocoa" }, client.GetRows("SELECT Name FROM Products WHERE Id > @Id", new { Id = 1 }).Select(r => r["Name"]));
        // A NULL value reads as null through long?.
        Assert.Equal(10L, client.GetValue<long?>("SELECT Stock FROM Products WHERE Id = 1"));
        Assert.Null(client.GetValue<long?>("SELECT Stock FROM Products WHERE Id = 2"));
        // Dictionary keys on the first column and takes the second as the value, so Id 3 maps to
        // Stock 3.
        Assert.Equal(3L, client.Dictionary<long, long?>("SELECT Id, Stock FROM Products")[3]);
        var rows = client.GetRows<Product>("SELECT * FROM Products ORDER BY Id").ToList();
        Assert.Equal((7.25, (long?)null, (long?)3), (rows[1].Price, rows[1].Stock, rows[2].Stock));
        // The second argument caps the row count: two of three rows with no filter, and one of the
        // two priced under 5 (2.5 and 4.0).
        Assert.Equal(2, client.Select<Product>(null, 2).Count());
        Assert.Single(client.Select<Product>(p => p.Price < 5, 1));
    }

    [Fact]
    public async Task UpdatesAndDeletesReachTheRightRows()
    {
        using var client = await Products();
        // With a predicate, the row named Cocoa is updated; without one, the Key Id 1 picks the
        // row, and a null Stock is written as NULL.
        client.Update(new Product { Id = 9, Name = "Hot cocoa", Price = 4.5, Stock = 1 }, p => p.Name == "Cocoa");
        client.Update(new Product { Id = 1, Name = "Green tea", Price = 3, Stock = null });
        Assert.Equal(new[] { "Green tea/3//", "Coffee/7.25//", "Hot cocoa/4.5/1/" },
            client.GetRows<Product>("SELECT * FROM Products ORDER BY Id").Select(p => $"{p.Name}/{p.Price}/{p.Stock}/"));

        // Price > 7 removes only Coffee (7.25) and the key delete removes Id 1, leaving Hot cocoa
        // alone.
        client.Delete<Product>(p => p.Price > 7);
        client.Delete(new Product { Id = 1 });
        Assert.Equal("Hot cocoa", client.GetValue<string>("SELECT Name FROM Products"));
        Assert.Equal(1, client.Count("SELECT COUNT(*) FROM Products"));
    }

    [Fact]
    public void ModelsWithoutKeyAreRefused()
    {
        using var client = standIn.Client();
        Assert.Throws<NotImplementedException>(() => client.Update(new Unkeyed { Name = "x" }));
        Assert.Throws<NotImplementedException>(() => client.Delete(new Unkeyed { Name = "x" }));
    }
}
