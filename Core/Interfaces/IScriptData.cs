/*
 * Describes a script request: its text, parameters, flags, gid, paging position and persist
 * option.
 */
using Core.Enums;

namespace Core.Interfaces
{
    public interface IScriptData
    {
        bool Persist { get; }

        GatewayFlags ScriptFlags { get; }
        string Gid { get; }
        string Script { get; }
        object Parameters { get; }
        int PageIndex { get; }
        int PageSize { get; }
    }
}
