/*
 * Declares an HTTP client contract with settable headers and sync and async calls for each verb.
 * Sync calls report the status code through an out parameter, while async calls return the body, a
 * bool or the status code instead.
 */
using System.Net;

namespace Core.Interfaces
{
    public interface IApiClient
    {
        public void SetHeader(string key, string value);
        public void RemoveHeader(string key);
        public T Get<T>(string endpoint, out HttpStatusCode statusCode);
        public TResponse Post<TRequest, TResponse>(string endpoint, TRequest data, out HttpStatusCode statusCode);
        public void Post<TRequest>(string endpoint, out HttpStatusCode statusCode);
        public bool Put<T>(string endpoint, T data, out HttpStatusCode statusCode);
        public bool Delete(string endpoint, out HttpStatusCode statusCode);

        public Task<T> GetAsync<T>(string endpoint);
        public Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest data);
        /// <summary>
        /// This async post returns only the status code and no response body.
        /// </summary>
        public Task<HttpStatusCode> PostAsync<TRequest>(string endpoint, TRequest data);
        public Task<bool> PutAsync<T>(string endpoint, T data);
        public Task<bool> DeleteAsync(string endpoint);
    }
}
