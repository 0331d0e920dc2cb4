/*
 * Holds a query text together with a long identifier.
 */
namespace Core.DB.Models
{
    public class QueryRequest
    {
        public long LogId { get; set; }

        public string Query {  get; set; }
    }
}
