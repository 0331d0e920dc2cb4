/*
 * Describes a script result whose table is held as bytes, flagged by IsCompressed, and filled and
 * read back through SetResult and GetResult. It also carries error and paging state.
 */
using System.Data;

namespace Core.Interfaces
{
    public interface IScriptDataResult
    {
        string Gid { get; }
        string Lid { get; }
        public bool IsCompressed { get; }
        byte[] Result { get; }
        void SetResult(DataTable dt);
        DataTable GetResult();
        
        int RowsCount { get; }

        bool Error { get; }
        string ErrorMessage { get; }

        bool HasPage { get; }
        string NextPage { get; }
        int PageIndex { get; }
    }
}
