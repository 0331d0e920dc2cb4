/*
 * Converts DataTables to model arrays, string dictionaries, JSON and XML bytes, and fills them
 * back from XML given as base64 text, raw bytes, a stream or a file. Each Load overload that takes
 * bytes or a stream writes the decoded XML to a temporary file, passes it to the FileInfo
 * overload, and deletes the file in a finally block even when reading fails. ToResult and
 * FromResult wrap ToBytes and FromBytes without compression and block until they finish.
 */
using System.Data;
using Core.Converters;
using Core.Security;
using Newtonsoft.Json.Linq;
using Core.Interfaces;

namespace Core.DB.Extensions;

public static class DataTableExtension
{
    public static T[] ToModel<T>(this DataTable dt) where T : class, new()
    {
        return dt.Rows.Cast<DataRow>().Select(row => row.ToModel<T>()).ToArray();
    }


    /// <summary>
    /// Lazy: a row is mapped only when the sequence reaches it.
    /// </summary>
    public static IEnumerable<T> ToModelEnumerable<T>(this DataTable dt) where T : class, new()
    {
        foreach (var row in dt.Rows.Cast<DataRow>())
            yield return row.ToModel<T>();
    }


    public static async Task<string> Load(this DataTable dataTable, byte[] bytes, bool compacted = false)
    {
        var xmlFile = Path.GetTempFileName();

        try
        {
            // Tenta converter de base64; se falhar, assume que os bytes são o XML original
            byte[] data;
            // Bytes that are not valid base64 text are taken as the XML itself, so input that
            // happens to parse as base64 is always decoded.
            try
            {
                var base64 = System.Text.Encoding.UTF8.GetString(bytes);
                data = Convert.FromBase64String(base64);
            }
            catch (FormatException)
            {
                data = bytes;
            }

            // Descompacta se necessário
            if (compacted) data = await Compress.GZip(data, true);

            // Salva como XML em disco temporário
            await File.WriteAllTextAsync(xmlFile, System.Text.Encoding.UTF8.GetString(data), System.Text.Encoding.UTF8);

            // Agora chama o método que recebe FileInfo
            return await dataTable.Load(new FileInfo(xmlFile));
        }
        finally
        {
            File.Delete(xmlFile);
        }
    }
    
    public static async Task<string> Load(this DataTable dataTable, Stream stream, bool compacted = false)
    {
        var xmlFile = Path.GetTempFileName();
        try
        {
            // Certifica que o stream está no início
            if (stream.CanSeek) stream.Position = 0;
            
            // Unlike the byte[] overload there is no raw fallback, so text that is not base64
            // throws FormatException; disposing the reader also closes the caller's stream.
            using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
            {
                var base64 = await reader.ReadToEndAsync();
                
                // Decodifica base64 para bytes
                var bytes = Convert.FromBase64String(base64);

                // Decompacta, se necessário
                if (compacted) bytes = await Compress.GZip(bytes, true);

                // Converte bytes em string XML
                var decodedString = System.Text.Encoding.UTF8.GetString(bytes);

                // Salva XML em disco temporário
                await File.WriteAllTextAsync(xmlFile, decodedString);

                // Chama o método via FileInfo
                return await dataTable.Load(new FileInfo(xmlFile));
            }
        }
        finally
        {
            // Limpa o arquivo temporário
            File.Delete(xmlFile);
        }
    }

    public static async Task<string> Load(this DataTable dataTable, FileInfo file)
    {
        dataTable.ReadXml(file.FullName);
        // Returns Hash.Md5 applied to the file and then to that result, after ReadXml has loaded
        // the table.
        return Hash.Md5(Hash.Md5(file));
    }

    public static List<Dictionary<string, string>> ToDictionaryList(this DataTable dataTable)
    {
        var result = new List<Dictionary<string, string>>();
        foreach (DataRow row in dataTable.Rows)
        {
            var dict = new Dictionary<string, string>();
            foreach (DataColumn col in dataTable.Columns)
                dict[col.ColumnName] = row[col]?.ToString() ?? string.Empty;
            result.Add(dict);
        }

        return result;
    }

    public static string ToJson(this DataTable dataTable, Dictionary<string, string> map,
        JObject? schema)
    {
        return JsonConvert.DictionaryListToJson(ToDictionaryList(dataTable), map, schema);
    }

    public static async Task<byte[]> ToBytes(this DataTable @this, bool zip = true)
    {
        await using var ms = new MemoryStream();
        // WriteSchema keeps the column definitions in the XML so FromBytes can rebuild the columns
        // with their types.
        @this.WriteXml(ms, XmlWriteMode.WriteSchema);
        var ret = ms.ToArray();
        return zip ? await Compress.GZip(ret, false) : ret;
    }

    /// <summary>
    /// Names the table and keeps it as XML with its schema, as a script's Result.
    /// </summary>
    internal static byte[] ToResult(this DataTable dt, string name)
    {
        dt.TableName = name;
        return dt.ToBytes(false).GetAwaiter().GetResult();
    }

    internal static DataTable FromResult(byte[] result)
    {
        var dt = new DataTable();
        // Reads the uncompressed XML written by ToResult, blocking on FromBytes.
        dt.FromBytes(result, false).GetAwaiter().GetResult();
        return dt;
    }

    public static async Task FromBytes(this DataTable @this, byte[] data, bool zip = true)
    {
        // The zip flag has to match the one given to ToBytes, or the XML reader gets compressed
        // bytes or GZip gets plain XML.
        data = zip ? await Compress.GZip(data, true) : data;
        await using var ms = new MemoryStream(data);
        @this.ReadXml(ms);
    }
}
