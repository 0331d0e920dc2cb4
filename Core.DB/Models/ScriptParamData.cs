/*
 * Holds a script, its parameters and a serialized DataTable result under one Gid. AddParameters
 * formats the script for a database type and, when Unique, derives Gid from the formatted text.
 * SetResult and GetResult convert the result to and from bytes and wrap any failure in
 * InvalidOperationException.
 */
using System;
using System.Data;
using System.IO;
using Core.DB.Enums;
using Core.DB.Extensions;
using Core.Security;

namespace Core.DB.Models;

[Obsolete("Implement from interface")]
public record ScriptParamData(bool Unique = true) {

	public string Gid { get; set; } = Guid.NewGuid().ToString();
	public string ScriptString { get; set; } = null;
	public string Script { get; set; } = null;
	public object Parameters { get; set; } = null;
	public ScriptType ScriptType { get; set; }
	public byte[] Result { get; set; }
	public int Rows { get; set; } = -1;

	public void SetResult(DataTable dt) {
		ArgumentNullException.ThrowIfNull(dt, nameof(dt));

		try {
			// Rows is set before serializing, so a failure in ToResult leaves Rows updated while
			// Result and ScriptType keep their old values.
			Rows = dt.Rows.Count;
			// The table is named after Gid, as the XML root, and kept with its schema.
			Result = dt.ToResult(Gid);
			ScriptType = ScriptType.Result;
		}
		catch (Exception ex) {
			throw new InvalidOperationException("Erro ao serializar DataTable para Result.", ex);
		}
	}

	public DataTable GetResult() {
		if (Result == null) 
			return null;

		try {
			// The schema written by SetResult rebuilds the column types.
			return DataTableExtension.FromResult(Result);
		}
		catch (Exception ex) {
			throw new InvalidOperationException("Erro ao desserializar Result para DataTable.", ex);
		}
	}

	public void AddParameters(Enums.DbType type, ScriptType scriptType, string script, object parameters) {
		var fm = new QueryFormatter(type);
		ScriptString = fm.Format(script, (dynamic)parameters);
		ScriptString = fm.FixFunctions(ScriptString);

		// Hashing the formatted text gives the same Gid to the same script run with the same
		// parameter values.
		if (Unique)
			Gid = Hash.Md5(ScriptString);

		Script = script;
		ScriptType = scriptType;
		Parameters = parameters;
	}
}
