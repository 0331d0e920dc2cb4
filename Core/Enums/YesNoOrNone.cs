/*
 * Three-state answer where No is 0, the default, and None is -1.
 */
namespace Core.Enums;

public enum YesNoOrNone
{
    Yes = 1,
    No = 0,
    None = -1,
}
