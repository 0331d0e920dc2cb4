/*
 * Priorities from MinPriority 1 to MaxPriority 5; default(Priority) is 0, unnamed.
 */
namespace Core.Enums;

public enum Priority
{
    MaxPriority = 5,
    HighPriority = 4,
    Default = 3,
    LowPriority = 2,
    MinPriority = 1,
}
