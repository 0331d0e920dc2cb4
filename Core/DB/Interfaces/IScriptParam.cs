/*
 * Declares an obsolete contract of Gid, ScriptType, script text and parameters; its attribute
 * points to IScriptData.
 */
using System;
using Core.DB.Enums;

namespace Core.DB.Interfaces
{
    [Obsolete("Use IScriptData instead")]
    public interface IScriptParam
    {
        string Gid { get; }
        ScriptType ScriptType { get; }
        string Script { get; }
        object Parameters { get; }
    }
}
