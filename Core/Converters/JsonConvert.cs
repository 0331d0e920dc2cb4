/*
 * Turns flat CSV rows into a JSON array of objects grouped by a key column. Each cell is typed by
 * a JSON Schema, and the shape of each mapped property name decides whether it builds a nested
 * object, a typed collection or per-row array entries. DictionaryListToJson walks the rows and
 * hands each cell to one of four branches in a fixed order. ConvertValueBySchema or
 * ConvertValuePrimitiveBySchema gives the typed value, and GetPropertySchema finds the schema node
 * along a dotted path. Two Newtonsoft converters follow: one reads a single value or an array as a
 * List<T>, the other reads an int from a number or a numeric string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Core.Converters;

using Core;
using Core.Serialize;
using Newtonsoft.Json.Linq;
using NJsonConvert = Newtonsoft.Json.JsonConvert;

public static class JsonConvert
{
    /// <summary>
    /// Groups rows by the column that map["KEY"] names and builds one object per key. map sends
    /// each output property to a CSV column, and any missing column throws KeyNotFoundException.
    /// Plain properties are read only from the group's first row (i == 0). Dotted paths, typed
    /// collections and "x.[].y" array fields are read from every row, so later rows overwrite
    /// dotted values, while each row adds its own collection value and array entry.
    /// </summary>
    public static string DictionaryListToJson(List<Dictionary<string, string>> csvRows, Dictionary<string, string> map, JObject schema)
    {
        // Holds one output object per key value; objects stay plain dictionaries until the single
        // serialization at the end.
        var jObjectDictionary = new Dictionary<string, object>();
        string keyMap = map["KEY"];
        // GroupBy gathers the rows of one key even when they are scattered in the input, and i
        // restarts at 0 for each group, which TryHandleArrayProperty uses as the array slot.
        foreach (var group in csvRows.GroupBy(r => r[keyMap]))
        {
            var groupList = group.ToList();
            for (int i = 0; i < groupList.Count; i++)
            {
                Dictionary<string, string> row = groupList[i];
                string keyValue = row[keyMap];
                // Group keys are distinct, so this creates a fresh object at i == 0 and finds the
                // same one on every later row of the group.
                if (!jObjectDictionary.TryGetValue(keyValue, out var rowObj))
                {
                    rowObj = new Dictionary<string, object>();
                    jObjectDictionary[keyValue] = rowObj;
                }
                var obj = (Dictionary<string, object>)rowObj!;
                // The group key is stored once; a mapped plain property literally named "Key"
                // replaces it at i == 0.
                obj.TryAdd("Key", keyValue);

                // The "KEY" exclusion is case-sensitive, so a map entry "key" is treated as an
                // ordinary property.
                foreach (var pName in map.Keys.Where(k => k != "KEY"))
                {
                    string column = map[pName];
                    string csvValue = row[column];
                    // Array columns are tested first, so "Items.[].Sku" never reaches the dotted
                    // branch even though it contains a dot.
                    if (TryHandleArrayProperty(obj, pName, csvValue, i, schema))
                        continue;

                    // Dotted names win over typed collections, so "Info.Tags[LIST]" becomes
                    // obj["Info"]["Tags[LIST]"] holding the raw string, because no schema path
                    // matches it.
                    if (pName.Contains('.'))
                    {
                        object typedValue = ConvertValueBySchema(schema, pName, csvValue);
                        SetNestedProperty(obj, pName, typedValue);
                    }
                    else if (IsTypedArrayProperty(pName, out string propertyName, out string type))
                    {
                        // propertyName is the text before '[', so "Tags[HASH]" is typed by the
                        // schema property "Tags" and collected into obj["Tags"].
                        object typedValue = ConvertValueBySchema(schema, propertyName, csvValue);
                        AddTypedCollection(obj, propertyName, type, typedValue);
                    }
                    else if (i == 0)
                    {
                        // Names with a bracket that holds no letters, such as "Code[1]", also land
                        // here and keep the brackets in the output key.
                        object typedValue = ConvertValueBySchema(schema, pName, csvValue);
                        obj[pName] = typedValue;
                    }
                }
            }
        }
        return Json.To(jObjectDictionary.Values.ToList(), false, false);
    }
    // --- MÉTODOS AUXILIARES ---

    private static readonly Regex ArrayNamePattern = new("^([^\\[]+)\\[\\]\\.?(.*)$", RegexOptions.Compiled);
    /// <summary>
    /// Needs at least one character between the brackets, so the empty "[]" of array columns never
    /// matches, while "Tags[HASH]" captures "HASH".
    /// </summary>
    private static readonly Regex ArrayContentPattern = new(@"\[([^\]]+)\]", RegexOptions.Compiled);
    /// <summary>
    /// Keeps the first run of ASCII letters from the bracket content: "[ LIST ]" gives "LIST" and
    /// "[1]" gives no match.
    /// </summary>
    private static readonly Regex TypePattern = new(@"([A-Za-z]+)", RegexOptions.Compiled);

    /// <summary>
    /// Every fallback returns the raw string: an unknown path, a node without "type", or a value no
    /// listed type can parse (type "integer", value "abc") all yield "abc". Only empty cells and
    /// enum misses yield null.
    /// </summary>
    private static object? ConvertValueBySchema(JObject schema, string propertyPath, string value)
    {
        // Empty cells become null before any schema lookup, whatever type the schema declares.
        if (string.IsNullOrEmpty(value))
            return null;

        var propSchema = GetPropertySchema(schema, propertyPath);
        if (propSchema == null)
            return value;

        var type = propSchema["type"];
        if (type == null)
            return value;

        List<string> typeList = new();
        // "type" may be one name or an array of names such as ["integer","null"].
        if (type.Type == JTokenType.Array)
            typeList = type.ToObject<List<string>>()!;
        else
            typeList.Add(type.ToString());

        if (typeList.Contains("null") && string.IsNullOrEmpty(value))
            return null;

        // Handle array type
        if (typeList.Contains("array"))
        {
            JObject? itemsSchema = propSchema["items"] as JObject;
            if (itemsSchema == null)
                return value;

            // The cell must hold JSON array text: "[1,2]" with items of type integer gives a list
            // of int 1 and 2. Text that fails to parse, such as "5", is returned unchanged.
            try
            {
                var jArray = JArray.Parse(value);
                var list = new List<object?>();
                foreach (var item in jArray)
                {
                    // Object items keep only the properties their items schema lists; every other
                    // item is typed by the items schema itself.
                    if (item.Type == JTokenType.Object)
                    {
                        var obj = (JObject)item;
                        Dictionary<string, object?> typedItemDict = ConvertObjectBySchema(obj, itemsSchema);
                        list.Add(typedItemDict);
                    }
                    else
                    {
                        object? typedItem = ConvertValuePrimitiveBySchema(itemsSchema, item.ToString());
                        list.Add(typedItem);
                    }
                }
                return list;
            }
            catch
            {
                return value;
            }
        }

        // Types are tried as integer, number, boolean, string, whatever order the schema lists
        // them in. With ["number","integer"], "12" becomes int 12, while "12.5" fails int.TryParse
        // and becomes decimal 12.5.
        if (typeList.Contains("integer") && int.TryParse(value, out int intVal))
            return intVal;

        // Invariant culture with NumberStyles.Any treats the comma as a group separator, so
        // "1,234.5" becomes 1234.5m.
        if (typeList.Contains("number") && decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decVal))
            return decVal;

        // bool.TryParse accepts "true" or "false" in any letter case, but not "1" or "yes".
        if (typeList.Contains("boolean") && bool.TryParse(value, out bool boolVal))
            return boolVal;

        if (typeList.Contains("string"))
        {
            // A value outside the enum list becomes null rather than the raw string; List.Contains
            // compares strings ordinally and case-sensitively.
            var enumSchema = propSchema["enum"] as JArray;
            if (enumSchema != null)
            {
                var enumValues = enumSchema.Select(e => e.Type == JTokenType.Null ? null : e.ToString()).ToList();
                if (!enumValues.Contains(value))
                {
                    return null;
                }
            }
            return value;
        }

        return value;
    }

    /// <summary>
    /// The result holds every property the schema lists, with null for those missing from the item,
    /// and drops item properties the schema does not list. Values go through jVal.ToString(), so a
    /// JSON null becomes null and a nested object or array stays as its JSON text.
    /// </summary>
    private static Dictionary<string, object?> ConvertObjectBySchema(JObject obj, JObject schema)
    {
        var result = new Dictionary<string, object?>();
        var props = schema["properties"] as JObject;
        if (props != null)
        {
            foreach (var prop in props.Properties())
            {
                string key = prop.Name;
                // Each property schema must be a JSON object, or this cast throws
                // InvalidCastException.
                var subSchema = (JObject)prop.Value;
                if (obj.TryGetValue(key, out var jVal))
                {
                    object? value = ConvertValuePrimitiveBySchema(subSchema, jVal.ToString());
                    result[key] = value;
                }
                else
                {
                    result[key] = null;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the same parse order as ConvertValueBySchema without enum or array handling. A schema
    /// without "type" leaves the list empty and returns the string.
    /// </summary>
    private static object? ConvertValuePrimitiveBySchema(JObject propSchema, string value)
    {
        var type = propSchema["type"];
        if (string.IsNullOrEmpty(value))
            return null;

        List<string> typeList = new();
        if (type is { Type: JTokenType.Array })
            typeList = type.ToObject<List<string>>()!;
        else if (type != null)
            typeList.Add(type.ToString());

        if (typeList.Contains("null") && string.IsNullOrEmpty(value))
            return null;
        // Unlike ConvertValueBySchema, integers parse with invariant culture and NumberStyles.Any,
        // so "1,234" becomes 1234.
        if (typeList.Contains("integer") && int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out int intVal))
            return intVal;
        if (typeList.Contains("number") && decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decVal))
            return decVal;
        if (typeList.Contains("boolean") && bool.TryParse(value, out bool boolVal))
            return boolVal;
        if (typeList.Contains("string"))
            return value;

        return value;
    }

    /// <summary>
    /// "Address.City" resolves schema.properties.Address.properties.City. The result is null at the
    /// first step lacking "properties" or the name, or when a step's node is not an object.
    /// </summary>
    private static JObject? GetPropertySchema(JObject schema, string propertyPath)
    {
        string[] parts = propertyPath.Split('.');
        JObject? current = schema;

        foreach (string part in parts)
        {
            if (current == null) return null;
            var properties = current["properties"] as JObject;
            if (properties == null) return null;

            if (!properties.TryGetValue(part, out var prop))
                return null;

            current = prop as JObject;
        }

        return current;
    }

    /// <summary>
    /// Handles "name.[].field" columns: obj[name] is a list where row i of the group fills
    /// entries[i]. So columns "Items.[].Sku" and "Items.[].Qty" over two rows give Items = [{Sku,
    /// Qty}, {Sku, Qty}]. Returning false sends the caller on to the other branches.
    /// </summary>
    private static bool TryHandleArrayProperty(Dictionary<string, object?> obj, string pName, string value, int line, JObject schema)
    {
        if (!pName.Contains(".[]."))
            return false;

        // Group 1 stops at the first '[', so "a[x].[].b" fails the match and the caller treats it
        // as a dotted name.
        var match = ArrayNamePattern.Match(pName);
        if (!match.Success)
            return false;

        string name = match.Groups[1].Value;
        // Group 1 ends with the dot of ".[].", so "Items." becomes "Items".
        name = name[..^1]; // Remove o '.' final
        // left is the text after "[]." ("Sku"); it is empty for "Tags.[].", which stores
        // entry["Value"]. A dotted left such as "Dim.W" stays one flat key.
        string left = match.Groups[2].Value;

        // Garante lista com tamanho da linha atual
        if (!obj.TryGetValue(name, out var list))
            obj[name] = list = new List<Dictionary<string, object?>>();

        // obj[name] must have been created here; a plain or dotted property with the same name
        // makes this cast throw InvalidCastException.
        var entries = (List<Dictionary<string, object?>>)list;
        // Each row visits every array column, so row i appends one entry here and the row's later
        // columns for the same array reuse it.
        while (entries.Count <= line)
            entries.Add([]);

        var entry = entries[line];

        // Buscar o schema para este campo
        JObject? fieldSchema = GetPropertySchema(schema, name);

        JObject? itemsSchema = fieldSchema?["items"] as JObject;
        object? typedValue;

        // Only items.properties[left] is consulted. Without it, or with an empty left, the raw
        // string is kept, even an empty one, where ConvertValuePrimitiveBySchema would give null.
        if (itemsSchema != null && !string.IsNullOrEmpty(left))
        {
            // O campo left pode estar dentro das properties de items
            JObject? leftSchema = itemsSchema["properties"]?[left] as JObject;
            typedValue = leftSchema != null ? ConvertValuePrimitiveBySchema(leftSchema, value) : value;
        }
        else
        {
            typedValue = value;
        }

        if (string.IsNullOrEmpty(left))
            entry["Value"] = typedValue;
        else
            entry[left] = typedValue;

        return true;
    }

    /// <summary>
    /// "A.B.C" writes obj["A"]["B"]["C"], creating the missing levels. A prefix must not also be
    /// mapped as a plain property, or the cast at that step fails.
    /// </summary>
    private static void SetNestedProperty(Dictionary<string, object?> obj, string pName, object? value)
    {
        var keys = pName.Split('.');
        var current = obj;
        for (int i = 0; i < keys.Length - 1; i++)
        {
            if (!current.ContainsKey(keys[i]))
                current[keys[i]] = new Dictionary<string, object?>();
            current = (Dictionary<string, object?>)current[keys[i]]!;
        }
        current[keys.Last()] = value;
    }

    /// <summary>
    /// "Tags[HASH]" yields ("Tags", "HASH"). The result is false when there is no non-empty bracket
    /// or the bracket holds no letters.
    /// </summary>
    private static bool IsTypedArrayProperty(string pName, out string propertyName, out string type)
    {
        propertyName = null!;
        type = null!;

        var match = ArrayContentPattern.Match(pName);
        if (!match.Success)
            return false;

        // Cuts at the first '[', even when the matched bracket comes later in the name.
        propertyName = pName[..pName.IndexOf('[')];
        var typeMatch = TypePattern.Match(match.Groups[1].Value);
        if (!typeMatch.Success)
            return false;

        type = typeMatch.Groups[1].Value;
        return true;
    }

    private static void AddTypedCollection(Dictionary<string, object?> obj, string propertyName, string type, object? value)
    {
        // The match is case-sensitive, so "hash" throws FormatException. HASH uses default
        // equality, so cells "a", "a", "b" give {a, b} and several empty cells add one null; LIST
        // keeps every value in row order.
        switch (type)
        {
            case "HASH":
                if (!obj.ContainsKey(propertyName))
                    obj[propertyName] = new HashSet<object?>();
                ((HashSet<object?>)obj[propertyName]!).Add(value);
                break;
            case "LIST":
                if (!obj.ContainsKey(propertyName))
                    obj[propertyName] = new List<object?>();
                ((List<object?>)obj[propertyName]!).Add(value);
                break;
            default:
                throw new FormatException($"Tipo desconhecido na propriedade '{propertyName}': {type}");
        }
    }

    private static bool IsArrayValue(string pName) => ArrayContentPattern.IsMatch(pName);
}


public class SingleOrArrayConverter<T> : Newtonsoft.Json.JsonConverter
{
    /// <summary>
    /// Matches List&lt;T&gt; exactly, not arrays or other collection types.
    /// </summary>
    public override bool CanConvert(Type objectType) => objectType == typeof(List<T>);

    public override object? ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        var token = JToken.Load(reader);
        // A lone "x" read as List<string> gives ["x"]; array tokens deserialize as usual.
        if (token.Type != JTokenType.Array)
        {
            // Caso seja valor único, cria uma lista com ele
            return new List<T> { token.ToObject<T>()! };
        }
        return token.ToObject<List<T>>();
    }

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (value == null)
            return;

        var list = (List<T>)value;
        // A one-element list is written as a bare value, so [5] is written as 5, which ReadJson
        // turns back into [5]; empty and longer lists stay arrays.
        if (list.Count == 1)
            serializer.Serialize(writer, list[0]);
        else
            serializer.Serialize(writer, list);
    }
}

public class StringToIntConverter : Newtonsoft.Json.JsonConverter<int>
{
    public override int ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        // "42" gives 42; "4.2" or "" throws JsonSerializationException.
        if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
        {
            string? stringValue = (string?)reader.Value;
            if (int.TryParse(stringValue, out int intValue))
            {
                return intValue;
            }
            else
            {
                throw new Newtonsoft.Json.JsonSerializationException($"Unable to convert '{stringValue}' to int.");
            }
        }
        else if (reader.TokenType == Newtonsoft.Json.JsonToken.Integer)
        {
            // Convert.ToInt32 throws OverflowException for integers outside the int range.
            return Convert.ToInt32(reader.Value);
        }

        // Null, float and every other token kind throw, so 4.0 is rejected even though it is
        // whole.
        throw new Newtonsoft.Json.JsonSerializationException($"Unexpected token {reader.TokenType} when parsing int.");
    }

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, int value, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Writes a JSON number, so a value read from "42" is written back as 42.
        writer.WriteValue(value);
    }
}
