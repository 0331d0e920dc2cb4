/*
 * Holds SQL Server login settings and turns them into a connection string or a masked display
 * string, with UseIntegratedSecurity choosing between user/password and integrated security in
 * both.
 */
using Core.DB.Interfaces;
using System.ComponentModel.DataAnnotations;
namespace Core.DB.SqlServer.Models;
public class LoginData : ILoginData
{
    public string Username { get; set; }
    public bool UseIntegratedSecurity { get; set; }
    public string Server { get; set; } = string.Empty;
    public int Port { get; set; } = 1433;
    public string Database { get; set; } = string.Empty;
    [DataType(DataType.Password)]
    public string Password { get; set; }
    public string GetStringConnection()
    {
        // Server and port are joined with a comma, e.g. Server=db,1433; integrated security leaves
        // out Username and Password.
        if (!UseIntegratedSecurity)
            return $"Server={Server},{Port};Database={Database};User Id={Username};Password={Password};TrustServerCertificate=True";
        else
            return $"Server={Server},{Port};Database={Database};Integrated Security=True;TrustServerCertificate=True;";
    }
    public override string ToString()
    {
        // Shows the first password character and then one star per character, so "abc" becomes
        // "a***"; a null or empty password shows nothing.
        if (!UseIntegratedSecurity)
            return $"{Username}:{(string.IsNullOrEmpty(Password) ? Password : Password[..1])}{new string('*', Password?.Length ?? 0)}@{Database}.{Server}:{Port}";
        else
            return $"integrated_security@{Database}.{Server}:{Port}";
    }
}
