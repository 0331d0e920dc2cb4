/*
 * AES encryption and HMAC-SHA256 signing, both keyed from one passphrase. The constructor turns
 * the passphrase into a 32-byte key. EncryptString and DecryptString share one Base64 layout: the
 * IV followed by the ciphertext. ComputeHash signs the [Security] properties of an object with the
 * same key, which lets Serializer's Deserialize decrypt values and then check their signature.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Core.Security.Interfaces;

namespace Core.Security;

public class Encryption : IEncryption
{
    private readonly byte[] _encryptionKey;

    public Encryption(string key)
    {
        using var sha256 = SHA256.Create();
        // SHA-256 yields 32 bytes, so AES runs with a 256-bit key whatever the passphrase length.
        _encryptionKey = sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
    }

    public string DecryptString(string encryptedText)
    {
        var fullCipher = Convert.FromBase64String(encryptedText);

        using var aes = Aes.Create();
        aes.Key = _encryptionKey;

        // The AES block is 128 bits, so the first 16 decoded bytes are the IV and the rest is
        // ciphertext.
        var iv = new byte[aes.BlockSize / 8];
        var cipherText = new byte[fullCipher.Length - iv.Length];

        Array.Copy(fullCipher, iv, iv.Length);
        Array.Copy(fullCipher, iv.Length, cipherText, 0, cipherText.Length);
        aes.IV = iv;

        using var decryptor = aes.CreateDecryptor();
        var decryptedBytes = decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
        return Encoding.UTF8.GetString(decryptedBytes);
    }

    public string EncryptString(string plainText)
    {
        using var aes = Aes.Create();
        aes.Key = _encryptionKey;
        // A fresh IV per call makes the same plaintext encrypt to different strings. Prepending
        // the IV lets DecryptString recover it.
        aes.GenerateIV();

        using var encryptor = aes.CreateEncryptor();
        var plainBytes = Encoding.UTF8.GetBytes(plainText);
        var encryptedBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        var combined = new byte[aes.IV.Length + encryptedBytes.Length];
        Array.Copy(aes.IV, 0, combined, 0, aes.IV.Length);
        Array.Copy(encryptedBytes, 0, combined, aes.IV.Length, encryptedBytes.Length);

        return Convert.ToBase64String(combined);
    }

    
    public string ComputeHash<T>(T obj)
    {
        var stringBuilder = new StringBuilder();
        foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var attribute = property.GetCustomAttribute<Attributes.SecurityAttribute>();
            // Properties without [Security] have no effect on the hash.
            if (attribute == null) continue;
            
            var value = property.GetValue(obj)?.ToString() ?? string.Empty;
            // Length prefixes keep field boundaries fixed: "ab","c" gives "2:ab1:c" while "a","bc"
            // gives "1:a2:bc". A null value contributes "0:".
            stringBuilder.Append($"{value.Length}:{value}");
        }

        var bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
        var hash = HMACSHA256.HashData(_encryptionKey, bytes);
        return Convert.ToBase64String(hash);
    }
}
