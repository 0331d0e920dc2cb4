/*
 * Base giving secured types an Expires value, seven days after creation, included in signatures.
 */
using Core.Security.Attributes;
using Core.Security.Interfaces;

namespace Core.Security;

public abstract class SecurityBase : ISecurity
{
    [Security]
    public virtual DateTime Expires { get; init; } = DateTime.Now.AddDays(7);
}
