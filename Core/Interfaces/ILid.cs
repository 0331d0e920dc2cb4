/*
 * Read-only contract exposing a version number, a Lid string and a reference code.
 */
using Core.Security.Interfaces;

namespace Core.Interfaces
{
    public interface ILid
    {
        int Version { get; }
        string Lid { get; }
        string RefCode { get; }
    }
}
