/*
 * Holds a named system mutex so a caller can tell whether another holder exists.
 */
namespace Core;

public class Locker
{
    private Mutex _mutex;
    public readonly bool CreatedNew;

    public Locker(string projectId)
    {
        // CreatedNew is false when a mutex named projectId already exists, for example in a second
        // running instance.
        _mutex = new Mutex(true, projectId, out var createdNew);
        CreatedNew = createdNew;
    }
}
