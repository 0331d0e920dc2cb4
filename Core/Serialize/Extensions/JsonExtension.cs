/*
 * Converts parsed JSON into plain .NET values. ConvertJsonArray handles Newtonsoft arrays and
 * ConvertJsonElement handles System.Text.Json elements. ConvertJsonElement calls itself on each
 * member and item. Objects become Dictionary<string, object?> and arrays become List<object?>,
 * with strings, numbers, booleans and nulls at the leaves.
 */
using Newtonsoft.Json.Linq;
using System.Text.Json;

namespace Core.Serialize.Extensions;

public static class JsonExtension
{
    public static List<object> ConvertJsonArray(this JArray jArray)
    {
        // A null from ToObject becomes an empty list.
        return jArray.ToObject<List<object>>() ?? [];
    }
    
    public static object? ConvertJsonElement(this JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
            {
                var dict = new Dictionary<string, object?>();
                foreach (var prop in element.EnumerateObject())
                    dict[prop.Name] = ConvertJsonElement(prop.Value);
                return dict;
            }
            case JsonValueKind.Array:
            {
                var list = new List<object?>();
                foreach (var item in element.EnumerateArray())
                    list.Add(ConvertJsonElement(item));
                return list;
            }
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                // Numbers take the narrowest fit: 42 becomes int, 3000000000 long and 2.5 double.
                // A number none of them accepts stays as its raw text.
                if (element.TryGetInt32(out var intValue))
                    return intValue;
                if (element.TryGetInt64(out var longValue))
                    return longValue;
                if (element.TryGetDouble(out var doubleValue))
                    return doubleValue;
                return element.GetRawText();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            case JsonValueKind.Null:
                return null;
            default:
                // Any other kind keeps its raw JSON text.
                return element.GetRawText();
        }
    }
}
