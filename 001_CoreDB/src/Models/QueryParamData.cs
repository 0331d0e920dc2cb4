using Core.Enums;
using Core.Interfaces;

namespace Core.DB.Models
{
    public record QueryParamData : IScriptParamData
    {
        public string ScriptString { get; set; }

        public string Script { get; set; }

        public object Parameters { get; set; }

        /// <summary>
        /// Computed with no setter, so it is never serialized back in or changed; every instance
        /// reports Query.
        /// </summary>
        public ScriptType ScriptType => ScriptType.Query;
    }
}
