/*
 * Log message kinds; their numbers, not their declaration order, give the sort order.
 */
namespace Core.Enums;

public enum LogMessage
{
    Critical = 99,
    Debug = 1,
    Success = 10,
    Info = 20,
    Warning = 30,
    Error = 90,
    Trace = 80,
}
