/*
 * Declares database target flags where each version owns one bit from 1 << 1 upward and each
 * family ORs its versions, so (value & DbType.MsSql) != 0 tests for any listed SQL Server version;
 * also keeps an obsolete script-kind enum.
 */
using System;

namespace Core.DB.Enums;

[Obsolete]
public enum ScriptType { Query = 1, Insert = 2, Update = 3, Delete = 4, Result = 5, }

[Flags]
public enum DbType
{
    MsSql2014 = 1 << 1,
    MsSql2016 = 1 << 2,
    MsSql2019 = 1 << 3,
    MsSql2022 = 1 << 4,

    Hana1 = 1 << 5,
    Hana2 = 1 << 6,

    Sbo10 = 1 << 7,
    Sbo9 = 1 << 8,

    SL10 = 1 << 9,
    SL9 = 1 << 10,

    //MsSql2014 | MsSql2016 | MsSql2019 | MsSql2022
    MsSql = DbType.MsSql2014 | DbType.MsSql2016 | DbType.MsSql2019 | DbType.MsSql2022,

    //Hana1 | Hana2
    Hana = DbType.Hana1 | DbType.Hana2,

    //Sbo10 | Sbo9
    Sbo = DbType.Sbo10 | DbType.Sbo9,


    //SL10 | SL9
    SL = DbType.SL10 | DbType.SL9
}
