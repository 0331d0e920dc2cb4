namespace Core.DB.Interfaces;

/// <summary>
/// Marks a model that maps to a table through its Table attribute.
/// </summary>
public interface ITableModel
{
}
