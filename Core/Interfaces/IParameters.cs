/*
 * Read-only contract exposing a hash, a full path, an Sid and a Uid.
 */
namespace Core.Interfaces
{
    public interface IParameters
    {
        string Hash { get; }
        string FullPath { get; }
        int Sid { get; }
        string Uid { get; }
    }
}
