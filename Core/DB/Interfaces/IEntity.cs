namespace Core.DB.Interfaces;

/// <summary>
/// Marks a table model whose rows can be updated and deleted.
/// </summary>
public interface IEntity : ITableModel
{
}
