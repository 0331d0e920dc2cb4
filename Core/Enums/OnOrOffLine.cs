/*
 * Connection state where default(OnOrOffLine) is 0, which is OffLine.
 */
namespace Core.Enums;

public enum OnOrOffLine
{
    OnLine = 1,
    OffLine = 0
}
