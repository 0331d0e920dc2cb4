using System.Data;
using Core.DB.Extensions;
using Core.DB.Interfaces;
using Core.Enums;
using Core.Interfaces;

namespace Core.DB.Models
{
    public record QueryParamData : IScriptParamData, IScriptData
    {
        public string Gid { get; set; } = Guid.NewGuid().ToString();

        public string ScriptString { get; set; }

        public string Script { get; set; }

        public object Parameters { get; set; }

        public byte[] Result { get; set; }

        public bool Persist { get; set; }

        public GatewayFlags ScriptFlags { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// Computed with no setter, so it is never serialized back in or changed; every instance
        /// reports DatabaseQuery.
        /// </summary>
        public ScriptType ScriptType => ScriptType.DatabaseQuery;

        /// <summary>
        /// Keeps the table, named after Gid, as XML with its schema.
        /// </summary>
        public void SetResult(DataTable dt) => Result = dt.ToResult(Gid);

        public DataTable GetResult() => DataTableExtension.FromResult(Result);
    }
}
