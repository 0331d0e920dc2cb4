/*
 * Static helpers for random alphanumeric strings and MD5 hex digests. Random hashes a new GUID
 * plus the current ticks with SHA-512 and keeps only the letters and digits of the Base64 text.
 * The Md5 overloads all end in the two private digest routines. A string naming an existing file
 * is hashed by the file's bytes, and any other string by its UTF-8 bytes. String arrays are joined
 * by newlines, and objects are joined by '|' after JSON serialization.
 */
using System.Security.Cryptography;
using System.Text;
using Core.Serialize;

namespace Core.Security;

public static class Hash
{
    public static string Random(int size = -1)
    {
        var seed = $"{Guid.NewGuid()}+{DateTime.Now.Ticks}";
        var hash = SHA512.HashData(Encoding.UTF8.GetBytes(seed));
        // 64 hash bytes make 88 Base64 characters ending in "=="; removing '=', '+' and '/' leaves
        // at most 86.
        var value = string.Join("", Convert.ToBase64String(hash).Where(char.IsLetterOrDigit).ToArray());
        // Size -1 returns the whole filtered string, and size 0 returns an empty string through
        // Substring(0, 0).
        if (size == -1) return value;
        if (value.Length > size) return value.Substring(0, size);
        // A longer size takes the rest from further hashes.
        return value + Random(size - value.Length);
    }
    
    public static string Md5(FileInfo inputFile)
    {
        ArgumentNullException.ThrowIfNull(inputFile);
        if (!inputFile.Exists)
            throw new FileNotFoundException("The specified file does not exist.", inputFile.FullName);
        
        // The file's own bytes are hashed, so binary content hashes as it is.
        var content = File.ReadAllBytes(inputFile.FullName);
        return ComputeMd5Hash(content);
    }

    public static string Md5(string input)
    {
        // Null or empty input returns an empty string, not the digest of no bytes.
        if (string.IsNullOrEmpty(input)) return string.Empty;
        // A string is tried as a path first; if a file exists there, its bytes are hashed instead
        // of the text.
        if (!File.Exists(input)) return ComputeMd5Hash(input);
        return Md5(new FileInfo(input));
    }
    
    public static string Md5(params string[] inputs)
    {
        if (inputs.Length == 0) return string.Empty;
        // For example, "a","b" hashes "a" + Environment.NewLine + "b", which still passes through
        // the file-path check.
        var concatenatedInput = string.Join(Environment.NewLine, inputs);
        return Md5(concatenatedInput);
    }
    
    public static string Md5(params object[] inputs)
    {
        // Md5(string.Empty) returns an empty string, so no objects also yields "".
        if (inputs is null || inputs.Length == 0) return Md5(string.Empty);
        // Each object goes through Json.To, so 1 and "x" join to 1|"x".
        var concatenatedInput = string.Join('|', inputs.Select(t => Json.To(t)));
        return Md5(concatenatedInput);
    }

    private static string ComputeMd5Hash(string text) => ComputeMd5Hash(Encoding.UTF8.GetBytes(text));

    private static string ComputeMd5Hash(byte[] data)
    {
        using var md5 = MD5.Create();
        var hash = md5.ComputeHash(data);
        var sb = new StringBuilder(hash.Length * 2);
        // Lowercase hex, two characters per byte, 32 characters in all.
        foreach (var t in hash) sb.Append(t.ToString("x2"));
        return sb.ToString();
    }
}
