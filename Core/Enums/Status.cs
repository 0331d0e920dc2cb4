/*
 * Status values 1, 2 and 4; zero, the default, has no name.
 */
namespace Core.Enums;

public enum Status
{
    Created = 1,
    Active = 2,
    Deleted = 4
}
