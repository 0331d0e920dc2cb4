/*
 * Fills a new T from one DataRow by reflection, matching each public instance property to a column
 * by its [Column] name or its own name and converting the value to the property's type;
 * DataTableExtension maps whole tables this way.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;

namespace Core.DB.Extensions;

public static class DataRowExtensions
{
    public static T ToModel<T>(this DataRow row) where T : class, new()
    {
        var obj = new T();
        var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var prop in properties)
        {
            var columnName = GetColumnName(prop);
            // Only a [Column] attribute with an empty Name reaches this skip; a null Name falls
            // back to the property name.
            if (string.IsNullOrEmpty(columnName)) continue;

            if (!row.Table.Columns.Contains(columnName)) continue;

            var value = row[columnName];
            if (value == DBNull.Value) continue;

            prop.SetValue(obj, ConvertTo(value, prop.PropertyType));
        }

        return obj;
    }

    internal static string GetColumnName(PropertyInfo prop)
    {
        var attr = prop.GetCustomAttribute<ColumnAttribute>();
        return attr?.Name ?? prop.Name;
    }

    internal static object? ConvertTo(object? value, Type targetType)
    {
        if (value == null || value == DBNull.Value) return null;

        // An int? property holding a long 7 is converted to int, giving 7; a value that can't be
        // converted throws.
        var underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;
        return Convert.ChangeType(value, underlyingType);
    }
}
