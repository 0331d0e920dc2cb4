/*
 * Flattens a DataTable into a list of string dictionaries, one per row and keyed by column name,
 * and hands that list with a caller-supplied map and schema to a JSON converter.
 */
using System.Collections.Generic;

namespace Core.Serialize.Extensions
{
    public static class DataTableExtension
    {
        public static List<Dictionary<string, string>> ToDictionaryList(this System.Data.DataTable dataTable)
        {
            var records = new List<Dictionary<string, string>>();
            foreach (System.Data.DataRow row in dataTable.Rows)
            {

                var record = new Dictionary<string, string>();

                foreach (System.Data.DataColumn column in dataTable.Columns)
                {
                    // DBNull cells become empty strings through ToString, and the fallback also
                    // turns any null text into an empty string.
                    record[column.ColumnName] = row[column]?.ToString() ?? string.Empty;

                }
                records.Add(record);
            }
            return records;
        }
        /// <summary>
        /// The row list is built in full before conversion starts.
        /// </summary>
        public static string ToJson(this System.Data.DataTable dataTable, Dictionary<string, string> map, Newtonsoft.Json.Linq.JObject schema)
            => Core.Converters.JsonConvert.DictionaryListToJson(dataTable.ToDictionaryList(), map, schema);

    }
}
