using Core.Enums;
using System.Data;

namespace Core.DB.Interfaces
{
    /// <summary>
    /// Contract for a stored script: its id, type, text, parameters and result. The result is held
    /// as a byte array, and SetResult and GetResult convert it to and from a DataTable.
    /// </summary>
    public interface IScriptParamData
    {
        /// <summary>
        /// Gets the unique identifier (GID) of the script.
        /// </summary>
        string Gid { get; }

        /// <summary>
        /// Gets the type of the script.
        /// </summary>
        ScriptType ScriptType { get; }

        /// <summary>
        /// Gets the script string content.
        /// </summary>
        string ScriptString { get; }

        /// <summary>
        /// Gets the script.
        /// </summary>
        string Script { get; }

        /// <summary>
        /// Gets the parameters to be used with the script.
        /// </summary>
        object? Parameters { get; }

        /// <summary>
        /// Gets the result data of the execution of this script, as a byte array.
        /// </summary>
        byte[] Result { get; }

        /// <summary>
        /// Sets the result of the script execution using a DataTable.
        /// </summary>
        /// <param name="dt">The DataTable containing the result of the script execution.</param>
        void SetResult(DataTable dt);

        /// <summary>
        /// Retrieves the result of the script execution as a DataTable.
        /// </summary>
        /// <returns>A DataTable containing the result of the script execution.</returns>
        DataTable GetResult();
    }
}
