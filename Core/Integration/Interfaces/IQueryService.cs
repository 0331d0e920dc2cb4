/*
 * Contract for sending a script request and fetching a table by gid.
 */
using Core.Interfaces;

namespace Core.Integration.Interfaces
{
    public interface IQueryService
    {
        public Task<string> Request(IScriptData script);
        Task<System.Data.DataTable> GetDataTable(string gid, bool waiting = false);
    }
}
