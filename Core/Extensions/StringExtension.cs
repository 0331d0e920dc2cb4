/*
 * String helpers for fixed-width text, enum parsing, readable labels, digit extraction and snake
 * case.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace Core.Extensions;
public static partial class StringExtension
{
    public static string Truncate(this string value, int maxLength) => value.Length > maxLength ? value.Substring(0, maxLength) : value;

    public static string FixLength(this string value, int length)
    {
        // Null or empty gives length spaces; "abc" with 5 gives "abc  " and "abcdef" with 3 gives
        // "abc".
        return string.IsNullOrEmpty(value) ? new string(' ', length) : value.Length > length ? value.Substring(0, length) : value.PadRight(length);
    }

    public static T ToEnumOrDefault<T>(this string value, T defaultValue) where T : struct, Enum
    {
        // Matches names in any letter case; numeric text such as "7" also parses, even when no
        // member has that value.
        return Enum.TryParse(value, true, out T result) ? result : defaultValue;
    }
    /// <summary>
    /// Splits only lowercase-to-uppercase boundaries: "OrderId" becomes "Order Id" while
    /// "HTTPServer" stays as is.
    /// </summary>
    public static string ToLabel(this string str) => CamelCaseBoundary().Replace(str, "$1 $2").Trim();

    public static long OnlyNumbers(this string str)
    {
        // Drops every non-digit, including a minus sign, so "A-12/3" gives 123; no digits or too
        // many digits for a long give 0.
        return long.TryParse(Regex.Replace(str, @"\D", ""), out long number) ? number : 0L;
    }
    public static string ToSnakeCase(this string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        // Primeiro, adiciona underscore antes de letras maiúsculas que são seguidas por letras minúsculas
        string result = Regex.Replace(text, @"(.)([A-Z][a-z]+)", "$1_$2");

        // Depois, adiciona underscore entre letras minúsculas ou dígitos e letras maiúsculas
        result = Regex.Replace(result, @"([a-z0-9])([A-Z])", "$1_$2");

        // "HTTPServerError" becomes "HTTP_Server_Error" after the two passes and
        // "http_server_error" here.
        return result.ToLower();
    }
    public static string FormatLabel(this string input, int startIndex = 0)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        // Skips startIndex characters, then title-cases in the current culture: "xxHELLO WORLD"
        // with 2 gives "Hello World". A startIndex past the end throws
        // ArgumentOutOfRangeException.
        return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(input[startIndex..].ToLower());
    }

    [GeneratedRegex("([a-z])([A-Z])")]
    private static partial Regex CamelCaseBoundary();
}
