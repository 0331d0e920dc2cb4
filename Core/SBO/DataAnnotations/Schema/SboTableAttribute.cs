/*
 * Mapping attributes that name SBO user columns and tables, keeping a vendor namespace beside
 * table names.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Core.SBO.DataAnnotations.Schema;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, 
    AllowMultiple = false)]
public class SboColumnAttribute : ColumnAttribute
{
    /// <summary>
    /// Column names get a "U_" prefix and are upper-cased, so "price" maps to "U_PRICE". A blank
    /// name reaches the base constructor first and is then rejected.
    /// </summary>
    public SboColumnAttribute(string name) : base($"U_{name.ToUpper()}")
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
    }
}

public class SboSystemTableAttribute : TableAttribute
{
    public readonly string VendorNameSpace;
    /// <summary>
    /// The table name goes to TableAttribute unchanged.
    /// </summary>
    public SboSystemTableAttribute(string vns, string name) : base(name) => VendorNameSpace = vns;
}

public class SboNoObjectTableAttribute : TableAttribute
{
    public readonly string VendorNameSpace;
    /// <summary>
    /// Records the auto flag given at construction.
    /// </summary>
    public readonly bool AutoIncrement;
    public SboNoObjectTableAttribute(string vns, string name, bool auto) : base(name)
    {
        VendorNameSpace = vns;
        AutoIncrement = auto;
    }
}
