/*
 * Marks properties that are signed and deserialized; Hide marks encrypted values.
 */
namespace Core.Security.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class SecurityAttribute : Attribute
{
    public readonly bool Hide;

    public SecurityAttribute(bool hide = false) => Hide = hide;
}
