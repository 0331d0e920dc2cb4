/*
 * Declares one method that yields a connection string for a login.
 */
namespace Core.DB.Interfaces;

public interface ILoginData
{
    string GetStringConnection();
}
