/*
 * Class attribute describing a user-defined table: its name, description, object type, and
 * archive, display and authorisation flags. The name is either given directly or built from the
 * environment's vendor namespace and a numeric code.
 */
using Core.Interfaces;

namespace Core.SBO.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class UserDefinedTableAttribute : Attribute
{
    public readonly string Name;
    public readonly string Description;
    public readonly int ObjType;
    public readonly bool Archived;
    public readonly bool Display;
    public readonly bool Authorisation;

    public UserDefinedTableAttribute(string name, string description, int objType, bool archived, bool display,
        bool authorisation)
    {
        Name = name;
        Description = description;
        ObjType = objType;
        Archived = archived;
        Display = display;
        Authorisation = authorisation;
    }
    
    public UserDefinedTableAttribute(IAppEnvironment env, int code, string description, int objType, bool archived, 
        bool display, bool authorisation)
    {
        // The name is the vendor namespace, "_UID" and the code padded to four digits. Namespace
        // "ABC" with code 7 gives "ABC_UID0007", code 12345 gives "ABC_UID12345", and a null
        // namespace leaves "_UID0007".
        Name = $"{env.VendorNameSpace}_UID{code:0000}";
        Description = description;
        ObjType = objType;
        Archived = archived;
        Display = display;
        Authorisation = authorisation;
    }
}
