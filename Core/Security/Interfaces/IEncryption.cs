/*
 * Contract for two-way string encryption and for hashing any object to a string.
 */
namespace Core.Security.Interfaces
{
    public interface IEncryption
    {
        string DecryptString(string encryptedText);
        string EncryptString(string plainText);
        string ComputeHash<T>(T obj);
    }

}
