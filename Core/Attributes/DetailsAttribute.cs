using System.ComponentModel;

namespace Core.Attributes;


/// <summary>
/// Esse atributo visa guardar informações para serem capturadas por um gerador de relatório ou para serem usadas em outro contexto.
/// </summary>
public class DetailsAttribute : DescriptionAttribute
{
    /// <summary>
    /// Holds the original key object, which the description text only copies through ToString().
    /// </summary>
    public readonly object Key;
    public DetailsAttribute(object key) : base(key.ToString() ?? string.Empty)
    {
        Key = key;
    }
    public DetailsAttribute(object key, string description) : base(description)
    {
        Key = key;
    }
}
