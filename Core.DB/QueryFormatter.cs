/*
 * Rewrites SQL text for a target database and inlines parameter values into it as literals.
 * FixFunctions swaps function names between the two parallel dialect tables and, outside Hana,
 * strips the escape character in front of brackets. Format and FormatCount normalize line breaks
 * and then replace @name, @{name} and [%n] placeholders with text built by FormatParameterValue or
 * FormatInlineValue; FormatCount first turns everything before the first FROM into SELECT
 * COUNT(*). ExtractColumnsByTable cuts a query at FROM and WHERE, splits the select list at
 * top-level commas and groups column aliases by table alias. The only state is the database type
 * and the two mapping arrays, set once in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Core.DB.Enums;
using Core.DB.Interfaces;
using Core.Serialize.Extensions;
using Newtonsoft.Json.Linq;

namespace Core.DB
{
    public class QueryFormatter
    {
        /// <summary>
        /// Used as the separator in the rebuilt lines; FormatColumn counts it as one character when
        /// it pads to column 40.
        /// </summary>
        private const string TabString = "\t";
        /// <summary>
        /// Parallel to _mssqlMapping: entry i in one array is the counterpart of entry i in the
        /// other, so both must keep the same length and order.
        /// </summary>
        private readonly string[] _hanaMapping;
        private readonly string[] _mssqlMapping;
        /// <summary>
        /// Tested with HasFlag. A value carrying both Hana and MsSql runs both directions in
        /// Replace, and the second pass turns everything back to the MsSql names.
        /// </summary>
        private DbType _dbType;

        /// <summary>
        /// Plain ordinal, case-sensitive substring replacement for each requested pair, so with
        /// Hana "ISNULL(a, 0)" becomes "IFNULL(a, 0)" while "isnull(" is left as written.
        /// </summary>
        private string Replace(string query, params int[] indexes)
        {
            var sqlText = query;
            foreach (var index in indexes)
            {
                if (_dbType.HasFlag(DbType.Hana))
                    sqlText = sqlText.Replace(_mssqlMapping[index], _hanaMapping[index]);

                if (_dbType.HasFlag(DbType.MsSql))
                    sqlText = sqlText.Replace(_hanaMapping[index], _mssqlMapping[index]);
            }
            return sqlText;
        }

        public QueryFormatter(DbType dbType)
        {
            _dbType = dbType;
            _hanaMapping = new[]
            {
                "IFNULL(",
                "LENGTH("
            };

            _mssqlMapping = new[]
            {
                "ISNULL(",
                "LEN("
            };
        }

        /// <summary>
        /// Indexes 0 and 1 cover both pairs in the mapping tables; a new pair needs its index added
        /// here as well.
        /// </summary>
        public string FixFunctions(string sqlText)
        {
            sqlText = Replace(sqlText, 0, 1);
            sqlText = RemoveEscapeFromBrackets(sqlText);
            return sqlText;
        }

        /// <summary>
        /// Blank or whitespace-only input returns an empty string; otherwise only the line endings
        /// change.
        /// </summary>
        private string Format(string sqlQuery)
        {
            if (string.IsNullOrWhiteSpace(sqlQuery))
                return string.Empty;

            sqlQuery = NormalizeLineBreaks(sqlQuery);

            return sqlQuery;
        }

        public string FormatCount(string sqlQuery, object parameters)
        {
            if (string.IsNullOrWhiteSpace(sqlQuery))
                return string.Empty;

            sqlQuery = "SELECT COUNT(*) " + sqlQuery[FindKeywordPosition(sqlQuery, "FROM")..];
            return (parameters == null ? Format(sqlQuery) : Format(sqlQuery, parameters));
        }

        public string Format(IScriptParam scriptParam)
        {
            return Format(scriptParam.Script, scriptParam.Parameters) ;
        }
        
        /// <summary>
        /// Null parameters skip placeholder replacement entirely, so the result differs from the
        /// input only in its line endings.
        /// </summary>
        public string Format(string sqlQuery, object parameters)
        {
            if (string.IsNullOrWhiteSpace(sqlQuery))
                return string.Empty;

            if (parameters == null)
                return Format(sqlQuery);

            var formattedQuery = Format(sqlQuery);
            formattedQuery = ReplaceParameters(formattedQuery, parameters);
            return formattedQuery;
        }

        /// <summary>
        /// Example: SELECT T0."Code" AS "Id", T0."Name" FROM OITM T0 yields T0 mapped to [Id]. The
        /// second column still creates the T0 key but adds nothing because it has no AS. Columns
        /// without a quoted, table-qualified name produce no entry.
        /// </summary>
        public Dictionary<string, List<string>> ExtractColumnsByTable(string sqlQuery)
        {
            var result = new Dictionary<string, List<string>>();

            if (string.IsNullOrWhiteSpace(sqlQuery))
                return result;

            var sections = SplitQueryIntoSections(sqlQuery);
            var selectSection = sections.select;

            var columns = ExtractColumnsInfo(selectSection);

            foreach (var column in columns)
            {
                if (string.IsNullOrEmpty(column.TableAlias))
                    continue;

                if (!result.ContainsKey(column.TableAlias))
                    result[column.TableAlias] = new List<string>();

                if (!string.IsNullOrEmpty(column.ColumnAlias))
                    result[column.TableAlias].Add(column.ColumnAlias);
            }

            return result;
        }

        private string NormalizeLineBreaks(string text)
        {
            // CRLF is replaced before lone CR so that each pair becomes one newline rather than
            // two.
            return text.Replace("\r\n", "\n").Replace("\r", "\n");
        }

        /// <summary>
        /// FROM must appear after position 0 for any split to happen, and WHERE is looked for only
        /// when FROM was found; without FROM the whole trimmed query is the select section and the
        /// other two are empty.
        /// </summary>
        private (string select, string from, string where) SplitQueryIntoSections(string sqlQuery)
        {
            var select = string.Empty;
            var from = string.Empty;
            var where = string.Empty;

            var fromPos = FindKeywordPosition(sqlQuery, "FROM");
            var wherePos = FindKeywordPosition(sqlQuery, "WHERE");

            if (fromPos > 0)
            {
                select = sqlQuery[..fromPos].Trim();

                if (wherePos > 0)
                {
                    from = sqlQuery.Substring(fromPos, wherePos - fromPos).Trim();
                    where = sqlQuery[wherePos..].Trim();
                }
                else
                {
                    from = sqlQuery[fromPos..].Trim();
                }
            }
            else
            {
                select = sqlQuery.Trim();
            }

            return (select, from, where);
        }

        private int FindKeywordPosition(string sqlQuery, string keyword)
        {
            // Word boundaries keep FROM from matching inside names like FROMDATE. The keyword goes
            // into the pattern unescaped, so callers pass plain words, and the first match wins
            // even inside a literal or comment.
            var pattern = @"\b" + keyword + @"\b";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            var match = regex.Match(sqlQuery);

            return match.Success ? match.Index : -1;
        }

        /// <summary>
        /// Rebuilds the select list as an optional SELECT line followed by one padded line per
        /// column. The split into lines is used only to test whether the first line starts with
        /// SELECT.
        /// </summary>
        private string FormatSelectSection(string selectSection)
        {
            if (string.IsNullOrWhiteSpace(selectSection))
                return string.Empty;

            var lines = selectSection.Split('\n');
            var result = new List<string>();

            var firstLine = lines[0].Trim();
            if (firstLine.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                result.Add("SELECT");

            var columns = ExtractColumnsInfo(selectSection);

            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                var formattedColumn = FormatColumn(column, i == 0);
                result.Add(formattedColumn);
            }

            return string.Join("\n", result);
        }

        private List<ColumnInfo> ExtractColumnsInfo(string selectSection)
        {
            var result = new List<ColumnInfo>();

            var selectClause = selectSection;
            // Six characters is the length of the SELECT keyword; the check is case-insensitive
            // and has no word boundary.
            if (selectClause.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                selectClause = selectClause[6..].Trim();

            var parts = SplitRespectingQuotesAndParentheses(selectClause, ',');

            foreach (var part in parts)
            {
                var column = ParseColumnExpression(part.Trim());
                result.Add(column);
            }

            return result;
        }

        /// <summary>
        /// Splits only at delimiters that sit outside quotes and at parenthesis depth zero, so "a,
        /// CONCAT(b, c), 'x,y'" gives "a", "CONCAT(b, c)" and "'x,y'". Each part is trimmed.
        /// </summary>
        private List<string> SplitRespectingQuotesAndParentheses(string text, char delimiter)
        {
            var result = new List<string>();
            var currentPart = new StringBuilder();
            var inQuotes = false;
            var parenthesesCount = 0;

            foreach (var c in text)
            {
                // Both quote characters flip the same flag, so a single quote inside a
                // double-quoted name also toggles it.
                if (c == '"' || c == '\'')
                {
                    inQuotes = !inQuotes;
                    currentPart.Append(c);
                }
                else if (c == '(')
                {
                    parenthesesCount++;
                    currentPart.Append(c);
                }
                else if (c == ')')
                {
                    parenthesesCount--;
                    currentPart.Append(c);
                }
                else if (c == delimiter && !inQuotes && parenthesesCount == 0)
                {
                    result.Add(currentPart.ToString().Trim());
                    currentPart.Clear();
                }
                else
                {
                    currentPart.Append(c);
                }
            }

            // A delimiter at the very end leaves the builder empty, so no empty trailing part is
            // added.
            if (currentPart.Length > 0)
                result.Add(currentPart.ToString().Trim());

            return result;
        }

        private ColumnInfo ParseColumnExpression(string columnExpression)
        {
            var info = new ColumnInfo();

            // The last AS names the column; an earlier one belongs to the expression, as in CAST(x AS int).
            var asMatch = Regex.Match(columnExpression, @"\bAS\b", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            var asPosition = asMatch.Success ? asMatch.Index : -1;
            // Position 0 is excluded, so an expression that starts with AS is kept whole with no
            // alias. Example: CAST(x AS int) AS "Qty" gives expression CAST(x AS int) and alias
            // Qty.
            if (asPosition > 0)
            {
                var expression = columnExpression[..asPosition].Trim();
                // Skips the two letters of AS; the rest, quotes included, goes to
                // ExtractQuotedText.
                var alias = columnExpression[(asPosition + 2)..].Trim();

                info.Expression = expression;
                info.ColumnAlias = ExtractQuotedText(alias);
                info.TableAlias = ExtractTableAlias(expression);
            }
            else
            {
                info.Expression = columnExpression;
                info.TableAlias = ExtractTableAlias(columnExpression);
            }

            return info;
        }

        private string ExtractQuotedText(string text)
        {
            // Returns the first double-quoted run without its quotes; an unquoted alias comes back
            // unchanged, surrounding text and all.
            var match = Regex.Match(text, "\"([^\"]+)\"");
            return match.Success ? match.Groups[1].Value : text;
        }

        private string ExtractTableAlias(string expression)
        {
            // Needs a word, a dot and a single- or double-quoted name, as in T0."Code"; an
            // unquoted T0.Code yields an empty string, which ExtractColumnsByTable skips.
            var match = Regex.Match(expression, "(\\w+)\\.[\"']([^\"']+)[\"']");
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        private string FormatColumn(ColumnInfo columnInfo, bool isFirst)
        {
            var sb = new StringBuilder();

            sb.Append(TabString);

            if (!isFirst)
                sb.Append(',');

            sb.Append(columnInfo.Expression);

            // Example: first column T0."Code" is 9 characters, so the length is 1 + 0 + 9 = 10 and
            // 30 spaces follow. Expressions past column 40 still get one space.
            var currentLength = TabString.Length + (isFirst ? 0 : 1) + columnInfo.Expression.Length;
            var padding = Math.Max(1, 40 - currentLength);
            sb.Append(new string(' ', padding));

            if (!string.IsNullOrEmpty(columnInfo.ColumnAlias))
            {
                sb.Append("AS ");
                sb.Append('"');
                sb.Append(columnInfo.ColumnAlias);
                sb.Append('"');
            }

            return sb.ToString();
        }

        /// <summary>
        /// The first line is kept only when it starts with FROM. It is split at its first space, so
        /// "FROM OITM T0" becomes FROM, a space, a tab and "OITM T0".
        /// </summary>
        private string FormatFromSection(string fromSection)
        {
            if (string.IsNullOrWhiteSpace(fromSection))
                return string.Empty;

            var lines = fromSection.Split('\n');
            var result = new List<string>();

            var firstLine = lines[0].Trim();
            if (firstLine.StartsWith("FROM", StringComparison.OrdinalIgnoreCase))
            {
                var fromParts = firstLine.Split(new[] { ' ' }, 2);
                if (fromParts.Length > 1)
                    result.Add($"FROM {TabString}{fromParts[1].Trim()}");
                else
                    result.Add(firstLine);
            }

            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i].Trim();

                // Formata linhas com JOIN
                if (line.Contains("JOIN"))
                {
                    var joinMatch = Regex.Match(line, @"(\w+\s+JOIN)\s+(.+)");
                    if (joinMatch.Success)
                    {
                        var joinType = joinMatch.Groups[1].Value;
                        var joinRest = joinMatch.Groups[2].Value;
                        result.Add($"{joinType} {TabString}{joinRest}");
                    }
                    else
                    {
                        result.Add(line);
                    }
                }
                else
                {
                    result.Add(line);
                }
            }

            return string.Join("\n", result);
        }

        /// <summary>
        /// Works like FormatFromSection: a leading WHERE gets a tab before its condition, and every
        /// later line is indented by one tab.
        /// </summary>
        private string FormatWhereSection(string whereSection)
        {
            if (string.IsNullOrWhiteSpace(whereSection))
                return string.Empty;

            var lines = whereSection.Split('\n');
            var result = new List<string>();

            // Primeira linha com WHERE
            var firstLine = lines[0].Trim();
            if (firstLine.StartsWith("WHERE", StringComparison.OrdinalIgnoreCase))
            {
                var whereParts = firstLine.Split(new[] { ' ' }, 2);
                if (whereParts.Length > 1)
                    result.Add($"WHERE {TabString}{whereParts[1].Trim()}");
                else
                    result.Add(firstLine);
            }

            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i].Trim();

                if (line.StartsWith("AND", StringComparison.OrdinalIgnoreCase) ||
                    line.StartsWith("OR", StringComparison.OrdinalIgnoreCase))
                {
                    // The keyword keeps the case it was written in, so "and b = 1" becomes tab,
                    // "and", tab, "b = 1".
                    var andOrMatch = Regex.Match(line, @"(AND|OR)\s+(.+)", RegexOptions.IgnoreCase);
                    if (andOrMatch.Success)
                    {
                        var operation = andOrMatch.Groups[1].Value;
                        var condition = andOrMatch.Groups[2].Value;
                        result.Add($"{TabString}{operation}{TabString}{condition}");
                    }
                    else
                    {
                        result.Add($"{TabString}{line}");
                    }
                }
                else if (line.StartsWith("--"))
                {
                    result.Add($"{TabString}{line}");
                }
                else
                {
                    result.Add($"{TabString}{line}");
                }
            }

            return string.Join("\n", result);
        }

        private string CombineSections(string selectSection, string fromSection, string whereSection)
        {
            var result = new List<string>();

            if (!string.IsNullOrWhiteSpace(selectSection))
                result.Add(selectSection);

            if (!string.IsNullOrWhiteSpace(fromSection))
                result.Add(fromSection);

            if (!string.IsNullOrWhiteSpace(whereSection))
                result.Add(whereSection);

            // Non-empty sections are joined with a blank line between them.
            return string.Join("\n\n", result);
        }

        private string ReplaceParameters(string sqlQuery, object parameters)
        {
            if (parameters == null)
                return sqlQuery;

            // Turns each accepted parameter shape into one dictionary. The JsonElement branch
            // casts the converted result to a dictionary, so it expects an object element. Any
            // other object is read through its public properties.
            Dictionary<string, object> paramDictionary = parameters switch
            {
                JObject jObject => jObject.ToObject<Dictionary<string, object>>() ??
                                   throw new NullReferenceException(),
                Dictionary<string, object> dictionary => dictionary,
                JsonElement ele => (Dictionary<string, object>)ele.ConvertJsonElement(),
                _ => ToParameterDictionary(parameters)
            };

            foreach (var item in paramDictionary)
            {
                // A caller's Dictionary is used directly, so its JArray values are overwritten in
                // place with the converted form.
                if (item.Value is JArray jArray)
                    paramDictionary[item.Key] = jArray.ConvertJsonArray();
            }

            return ReplaceParameters(sqlQuery, paramDictionary);
        }

        private Dictionary<string, object> ToParameterDictionary(object parameters)
        {
            var paramDictionary = new Dictionary<string, object>();
            // Property names are used exactly as declared, so new { id = 5 } gives the key "id"
            // with value 5.
            var properties = parameters.GetType().GetProperties();
            foreach (var property in properties)
                paramDictionary.Add(property.Name, property.GetValue(parameters));
            return paramDictionary;
        }

        private string ReplaceParameters(string sqlQuery, Dictionary<string, object> parameters)
        {
            var index = 0;
            // Placeholders are matched case-insensitively, and every replacement uses a lambda so
            // a $ inside a value is not read as a substitution reference.
            foreach (var param in parameters)
            {
                var paramValue = FormatParameterValue(param.Value);
                var inlineValue = FormatInlineValue(param.Value);
                var escapedKey = Regex.Escape(param.Key);

                // @{name} inserts the unquoted inline form, meant to sit inside an existing
                // literal such as '%@{name}%'.
                sqlQuery = Regex.Replace(sqlQuery,
                    $"@{{{escapedKey}}}",
                    _ => inlineValue,
                    RegexOptions.IgnoreCase);

                // The trailing boundary keeps key "id" from matching inside @idx.
                sqlQuery = Regex.Replace(sqlQuery,
                    $"@{escapedKey}\\b",
                    _ => paramValue,
                    RegexOptions.IgnoreCase);

                // The quoted form is replaced first and swallows its own quotes, so with {"id":5,
                // "name":"A"} '[%1]' becomes 'A' rather than ''A''. The positions come from the
                // dictionary's enumeration order, so [%0] here becomes 5.
                sqlQuery = Regex.Replace(sqlQuery,
                    $"'\\[%{index}\\]'",
                    _ => paramValue,
                    RegexOptions.IgnoreCase);

                sqlQuery = Regex.Replace(sqlQuery,
                    $"\\[%{index}\\]",
                    _ => paramValue,
                    RegexOptions.IgnoreCase);

                index++;
            }

            return sqlQuery;
        }

        /// <summary>
        /// Like FormatParameterValue but without surrounding quotes: strings only have their quotes
        /// doubled, and other values lose every single quote, so a DateTime yields its bare
        /// yyyy-MM-dd HH:mm:ss text and null still yields NULL.
        /// </summary>
        private static string FormatInlineValue(object? value)
        {
            if (value is IEnumerable collection && value is not string)
                return string.Join(", ", collection.Cast<object>().Select(v => FormatInlineValue(v)));

            return value switch
            {
                string str => str.Replace("'", "''"),
                char c => c == '\'' ? "''" : c.ToString(),
                _ => FormatParameterValue(value).Replace("'", "")
            };
        }

        /// <summary>
        /// Builds a SQL literal. A list [1, 2, 3] becomes "1, 2, 3" for use in IN (...), O'Brien
        /// becomes 'O''Brien', a bool becomes 1 or 0, and numbers use the invariant culture, so 1.5
        /// keeps its dot.
        /// </summary>
        internal static string FormatParameterValue(object? value)
        {
            if (value is IEnumerable collection && value is not string)
                return string.Join(", ", collection.Cast<object>().Select(v => FormatParameterValue(v)));

            return value switch
            {
                null => "NULL",
                string str => $"'{str.Replace("'", "''")}'",
                DateTime dt => $"'{dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}'",
                DateOnly d => $"'{d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}'",
                bool b => b ? "1" : "0",
                char c => c == '\'' ? "''''" : $"'{c}'",
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)!
            };
        }

        /// <summary>
        /// Only the first ESCAPE clause is read, but its character is removed before every [ or ]
        /// in the whole query. Example: LIKE '%![x!]%' ESCAPE '!' becomes LIKE '%[x]%' ESCAPE '!'.
        /// </summary>
        private string RemoveEscapeFromBrackets(string sqlQuery)
        {
            if (_dbType.HasFlag(DbType.Hana))
                return sqlQuery;

            var escapeMatch = Regex.Match(sqlQuery, @"ESCAPE\s+'(.)'", RegexOptions.IgnoreCase);
            if (!escapeMatch.Success)
                return sqlQuery;

            var escapeChar = escapeMatch.Groups[1].Value[0];
            // The backslash makes the escape character match literally when it is a regex
            // metacharacter such as a dot.
            var pattern = $@"\{escapeChar}([\[\]])";

            return Regex.Replace(sqlQuery, pattern, "$1");
        }

        /// <summary>
        /// Holds one parsed select-list entry. ColumnAlias stays null when there is no AS, while
        /// TableAlias is always set, empty when no qualified name matched.
        /// </summary>
        private class ColumnInfo
        {
            public string Expression { get; set; }
            public string ColumnAlias { get; set; }
            public string TableAlias { get; set; }
        }
    }
}
