/*
 * Disposable contract exposing seven read-only directory path strings, six application-specific
 * and one shared.
 */
using System;

namespace Core.FHS.Interfaces;

public interface IDirectories : IDisposable
{
    string VarLibApp { get; }
    string VarTmpApp { get; }
    string LogDirApp { get; }
    string VarCacheApp { get; }
    string ExecutableApp { get; }
    string EtcShared { get; }
    string EtcApp { get; }
}
