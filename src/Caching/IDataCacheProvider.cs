using System.Threading.Tasks;

namespace Mobile.Core.Caching
{
    /// <summary>
    /// Where cached blobs are kept. A provider stores and returns entries as they are: the
    /// expiry decision is made by DataCacheService from the CreatedDate, TTL and ServerDate it
    /// answers.
    /// </summary>
    public interface IDataCacheProvider
    {
        void Initialize();
        void Purge();
        void Clear();
        Task<DataCacheResponse<T>> TryGetAsync<T>(string key);
        Task PutAsync<T>(string key, long secondsToLive, T o);
        Task InvalidateAsync(string key);
        /// <summary>
        /// Removes every entry whose key contains the given text.
        /// </summary>
        Task InvalidateMatchingAsync(string key);
    }
}
