/*
 * Newtonsoft helpers. To serializes with optional null-skipping and indentation. The From
 * overloads deserialize from JSON text, files or a Base64 stream. CreateSchema and IsValid
 * generate and check JSON Schema.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;

namespace Core.Serialize;

public class Json
{
    public static string To<T>(T? @object, bool ignoreNull = false, bool indented = false) 
        => JsonConvert.SerializeObject(@object, 
            indented ? Formatting.Indented : Formatting.None,
            new JsonSerializerSettings()
            {
                NullValueHandling = ignoreNull 
                    ? NullValueHandling.Ignore : NullValueHandling.Include
            });

    public static T? From<T>(FileInfo file)
    {
        var json = File.ReadAllText(file.FullName);
        return JsonConvert.DeserializeObject<T>(json);
    }
    
    /// <summary>
    /// The argument is JSON text, not a path.
    /// </summary>
    public static T? From<T>(string file) => JsonConvert.DeserializeObject<T>(file);
    
    public static T? From<T>(Stream stream, Encoding? encoding = null)
    {
        // Rewinding means earlier reads of a seekable stream don't skip content.
        if (stream.CanSeek) stream.Position = 0;
        using var reader = new StreamReader(stream, encoding ?? Encoding.UTF8);  
        // The stream holds Base64 text, decoded to bytes and then read as UTF-8 JSON. The encoding
        // parameter applies only to reading the Base64 text.
        var byteArray = Convert.FromBase64String(reader.ReadToEnd());
        var json = Encoding.UTF8.GetString(byteArray);
        return From<T>(json);
    }

    public static T? From<T>(string path, string file)
    {
        return From<T>(new FileInfo(Path.Combine(path, file)));
    }

    public static string CreateSchema<T>()
    {
        var generator = new JSchemaGenerator();
        var schema = generator.Generate(typeof(T));
        return schema.ToString();
    }
    
    public static bool IsValid(string json, string schemaJson, out IList<string> errors)
    {
        var schema = JSchema.Parse(schemaJson);
        // The input must be a JSON object; an array or primitive makes JObject.Parse throw.
        var jObject = JObject.Parse(json);
        return jObject.IsValid(schema, out errors);
    }
}
