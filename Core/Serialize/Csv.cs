/*
 * Turns CSV text into JSON. The string overload writes the text to a temp file and reuses the
 * FileInfo overload. That overload reads rows with CsvHelper as header-keyed string dictionaries
 * and passes them, with map and schema, to Converters.JsonConvert.DictionaryListToJson.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Core.Serialize;

public class Csv
{
    public static string ToJson(string csv, Dictionary<string, string> map, JObject schema)
    {
        try
        {
            var tempFile = Path.GetTempFileName();
            File.WriteAllText(tempFile, csv);
            try
            {
                return ToJson(new FileInfo(tempFile), map, schema);
            }
            finally
            {
                // Runs whether parsing succeeds or throws, so the temp file is deleted either way.
                File.Delete(tempFile);
            }
        }
        catch(Exception e)
        {
            // The error is printed, then rethrown unchanged.
            Console.WriteLine(e);
            throw;
        }
    }

    public static string ToJson(FileInfo csvPath, Dictionary<string, string> map, JObject schema)
    {
        using var reader = new StreamReader(csvPath.FullName);
        // InvariantCulture keeps parsing independent of machine locale; null cells become empty
        // strings below.
        using var csv = new CsvHelper.CsvReader(reader, CultureInfo.InvariantCulture, false);
        var records = csv.GetRecords<dynamic>()
            .Select(r => (IDictionary<string, object>)r)
            .Select(d => d.ToDictionary(k => k.Key, k => k.Value?.ToString() ?? string.Empty))
            .ToList();
        return Converters.JsonConvert.DictionaryListToJson(records, map, schema);
    }
}
