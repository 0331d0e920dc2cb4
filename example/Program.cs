// Example: Example <server> <port> <database> <user> <password>
using System.ComponentModel.DataAnnotations.Schema;
using Core.DB.Interfaces;
using Core.DB.SqlServer;
using Core.DB.SqlServer.Models;

// Arguments are read by position, so fewer than five throws IndexOutOfRangeException, and a
// non-numeric port makes int.Parse throw.
var login = new LoginData { Server = args[0], Port = int.Parse(args[1]), Database = args[2], Username = args[3], Password = args[4] };
using var client = new MsSqlClient(login);

// Dropping the table first lets the example be rerun without piling up duplicate rows.
await client.Execute("DROP TABLE IF EXISTS Fruit; CREATE TABLE Fruit (Name nvarchar(50), Price float)");
foreach (var (name, price) in new[] { ("Apple", 1.25), ("Pear", 0.8), ("Cherry", 3.5) })
    await client.Execute("INSERT INTO Fruit (Name, Price) VALUES (@Name, @Price)", new { Name = name, Price = price });

// Of the inserted prices 1.25, 0.8 and 3.5, only Apple and Cherry satisfy Price > 1.
foreach (var fruit in client.Select<Fruit>(f => f.Price > 1))
    Console.WriteLine($"{fruit.Name}: {fruit.Price}");

/// <summary>
/// Implements ITableModel rather than IEntity, so the model is read-only.
/// </summary>
[Table("Fruit")]
public class Fruit : ITableModel
{
    public string Name { get; set; }
    public double Price { get; set; }
}
