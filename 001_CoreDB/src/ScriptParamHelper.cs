using System;
using System.Data;
using System.IO;
using Core.DB.Interfaces;
using Core.Interfaces;

namespace Core.DB {
    public static class ScriptParamHelper {
        /// <summary>
        /// Stamps the table with the script's Gid before serializing, so the XML root carries that
        /// identifier.
        /// </summary>
        public static IScriptDataResult SetResult<T>(T scriptParam, DataTable dt) where T : IScriptParam {
            ArgumentNullException.ThrowIfNull(dt, nameof(dt));

            try {
                var res = new Models.ScriptDataResult { Gid = scriptParam.Gid };

                res.RowsCount = dt.Rows.Count;
                dt.TableName = scriptParam.Gid;

                using var ms = new MemoryStream();
                // The schema is written with the data so a reader can rebuild column types.
                dt.WriteXml(ms, XmlWriteMode.WriteSchema);
                res.Result = ms.ToArray();

                return res;
            } catch (Exception ex) {
                throw new InvalidOperationException("Erro ao serializar DataTable para Result.", ex);
            }
        }
    }
}
