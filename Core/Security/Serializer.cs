/*
 * Reads JSON into a new T and checks its integrity. Serializer only carries an Encryption built
 * from a key. Deserialize fills each [Security] property from the JSON and decrypts hidden string
 * values. It then recomputes the HMAC with Encryption.ComputeHash and compares it with the JSON's
 * ValidationHash field.
 */
using Core.Security.Attributes;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Reflection;

namespace Core.Security;

public class Serializer
{
    public readonly Encryption Encryption;
    
    public Serializer(string key) => Encryption = new(key);
}

public static class SerializerExtension
{
    public static T Deserialize<T>(this Serializer s, string json) where T : new()
    {
        var jsonObj = JObject.Parse(json);
        var receivedHash = jsonObj.Value<string>("ValidationHash");
        // Removing the field keeps it from being read as data, even by a property with that name.
        jsonObj.Remove("ValidationHash");

        var result = new T();
        var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var property in properties)
        {
            var securityAttr = property.GetCustomAttribute<SecurityAttribute>();
            // Properties without [Security] are not read and keep whatever new T() gave them.
            if(securityAttr == null) continue;
            var descriptionAttr = property.GetCustomAttribute<DescriptionAttribute>();
            // A [Description] on the property supplies its JSON key instead of the property name.
            var jsonKey = descriptionAttr != null ? descriptionAttr.Description : property.Name;
            
            var jValue = jsonObj[jsonKey];
            // A missing key leaves the default value, which still goes into the recomputed hash.
            if(jValue == null) continue;
            if (securityAttr.Hide && jValue.Type == JTokenType.String)
            {
                var encryptedString = jValue.Value<string>()!;
                var decrypted = s.Encryption.DecryptString(encryptedString);
                property.SetValue(result, Convert.ChangeType(decrypted, property.PropertyType));
            }
            else
            {
                var value = jValue.ToObject(property.PropertyType);
                property.SetValue(result, value);
            }
        }

        // The hash covers decrypted values, so the sender must sign the plaintext.
        var computedHash = s.Encryption.ComputeHash(result);
        // A missing ValidationHash reads as null, which never equals the Base64 hash, so that
        // throws too.
        return computedHash != receivedHash ? throw new InvalidOperationException("Data validation hash mismatch: data may have been tampered.") : result;
    }
}
