/*
 * Wraps a DataTable in a new ScriptDataResult that carries the script's Gid.
 */
using System;
using System.Data;
using System.IO;
using Core.DB.Interfaces;
using Core.Interfaces;

namespace Core.DB {
    public static class ScriptParamHelper {
        public static IScriptDataResult SetResult<T>(T scriptParam, DataTable dt) where T : IScriptParam {
            ArgumentNullException.ThrowIfNull(dt, nameof(dt));

            // A null table throws ArgumentNullException before this try, so only serialization
            // failures are wrapped again.
            try {
                var res = new Models.ScriptDataResult { Gid = scriptParam.Gid };
                res.SetResult(dt);
                return res;
            } catch (Exception ex) {
                throw new InvalidOperationException("Erro ao serializar DataTable para Result.", ex);
            }
        }
    }
}
