/*
 * None is zero and each action owns one bit from 1 << 1, so actions combine with |.
 */
using System;

namespace Core.Enums;

[Flags]
public enum DataAction
{
    None = 0,

    Add = 1 << 1,
    Update = 1 << 2,
    Delete = 1 << 3,

    Disable = 1 << 4,
    Enable = 1 << 5,
}
