/*
 * Joins the segments one at a time and creates each missing directory along the way, returning the
 * full path, or an empty string for no segments. A rooted segment makes Path.Combine drop the
 * segments before it.
 */
using System.IO;

namespace Core.Extensions;

public static class DirectoryHelper
{
    public static string CreateDirectoryRecursively(params string[] paths)
    {
        if (paths.Length == 0)
            return string.Empty;

        var currentPath = string.Empty;
        foreach (string path in paths)
        {
            currentPath = Path.Combine(currentPath, path);
            if (!Directory.Exists(currentPath))
                Directory.CreateDirectory(currentPath);
        }
        return currentPath;
    }
}
