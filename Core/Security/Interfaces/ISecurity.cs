/*
 * Contract exposing a single expiry date and time.
 */
namespace Core.Security.Interfaces
{
    public interface ISecurity
    {
        DateTime Expires { get; }
    }

}
