/*
 * Reads manifest resources embedded in an assembly, as a stream or as text, defaulting to the
 * caller's assembly found by walking the stack. GetResourceString is kept from inlining so its own
 * frame stays on the stack and frame 2 is its caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Core.Resources;

public static class Resource
{
    public static Stream GetResourceStream(string resourceName, Assembly? assembly = null)
    {
        // Frame 2 is the caller of this method; GetResourceString names its own caller's
        // assembly before calling in.
        assembly ??= GetCallingAssembly(2);
        if (assembly == null)
            throw new NullReferenceException("assembly is null");

        // Takes the first manifest name ending with the request, so "data.json" matches
        // "App.Files.data.json" and any other name with that suffix.
        resourceName = assembly.GetManifestResourceNames().FirstOrDefault(t => t.EndsWith(resourceName)) ?? throw new NullReferenceException(resourceName + " not found");

        var stream = assembly.GetManifestResourceStream(resourceName);
        return stream ?? throw new FileNotFoundException($"Resource '{resourceName}' not found.");
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetResourceString(string resourceName, Assembly? assembly = null)
    {
        using Stream? stream = GetResourceStream(resourceName, assembly ?? GetCallingAssembly(2));
        // Reads from the start; StreamReader detects a byte order mark and otherwise decodes
        // UTF-8.
        stream.Position = 0;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
    public static Assembly? GetCallingAssembly(int index = 1)
    {
        StackTrace stackTrace = new StackTrace();
        // Frames count from this method: 0 is GetCallingAssembly and 1 is its caller.
        StackFrame stackFrame = stackTrace.GetFrame(index);
        var method = stackFrame!.GetMethod();
        return method.DeclaringType?.Assembly;
    }
}
