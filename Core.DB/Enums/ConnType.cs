using System;
using System.Linq;

namespace Core.DB.Enums
{
    /// <summary>
    /// Extension methods for ConnType enum handling flag composition
    /// </summary>
    public static class ConnTypeExtensions
    {
        /// <summary>
        /// Gets the database type flag from a ConnType flag combination
        /// </summary>
        /// <param name="connType">The connection type enum value</param>
        /// <returns>The database type flag (MsSql or Hana), or the original value if no database type is found</returns>
        public static ConnType GetDatabaseType(this ConnType connType)
        {
            // SQL Server is tested before HANA, so a value holding bits of both kinds yields
            // MsSql. For example, Sbo (4 + 2 = 6) masked with MsSql (8 + 4 = 12) gives 4, which is
            // nonzero, so the result is MsSql.
            if ((connType & ConnType.MsSql) != 0)
            {
                return ConnType.MsSql;
            }

            // Reached only when neither SQL Server bit (4 or 8) is set.
            if ((connType & ConnType.Hana) != 0)
            {
                return ConnType.Hana;
            }

            // Every defined bit belongs to MsSql or Hana, so this returns only values with none of
            // bits 2 to 16, such as zero.
            return connType;
        }
    }

    /// <summary>
    /// Enumeration of connection types that can be requested
    /// </summary>
    [Flags]
    public enum ConnType
    {
        /// <summary>
        /// SAP Business One HANA
        /// </summary>
        SboHana = 1 << 1,

        /// <summary>
        /// SAP Business One MS SQL
        /// </summary>
        SboMsql = 1 << 2,

        /// <summary>
        /// ADO Sql Server
        /// </summary>
        AdoMssql = 1 << 3,

        /// <summary>
        /// ADO Hana
        /// </summary>
        AdoHana = 1 << 4,

        /// <summary>
        /// Sbo driver (both MsSql and Hana)
        /// </summary>
        Sbo = SboMsql + SboHana,

        /// <summary>
        /// ADO driver (both MsSql and Hana)
        /// </summary>
        Driver = AdoMssql + AdoHana,

        /// <summary>
        /// Microsoft Sql Server (both Sbo and ADO)
        /// </summary>
        MsSql = AdoMssql + SboMsql,

        /// <summary>
        /// Hana (both Sbo and Ado)
        /// </summary>
        Hana = AdoHana + SboHana
    }
}
