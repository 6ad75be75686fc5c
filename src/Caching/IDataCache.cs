using System;
using System.Threading.Tasks;

namespace Mobile.Core.Caching
{
    /// <summary>
    /// The app's cache of back-office answers (App.Cache). GetAsync answers the cached value for a
    /// key while it is valid, and otherwise runs fetch, stores its result and answers that.
    /// </summary>
    public interface IDataCache
    {
        /// <summary>
        /// Caches without an interval: the entry lives for DataCacheConfig.SecondsToLive (by
        /// default until it is invalidated).
        /// </summary>
        Task<T> GetAsync<T>(string key, Func<Task<T>> fetch);
        Task<T> GetAsync<T>(string key, CacheInterval ttl, Func<Task<T>> fetch);

        Task InvalidateAsync(string key);
        /// <summary>
        /// Removes the entry whose key is string.Format(format, args), e.g. ("Customer_{0}", 42).
        /// </summary>
        Task InvalidateAsync(string format, params object[] args);
        /// <summary>
        /// Removes every entry whose key contains string.Format(format, args), e.g.
        /// ("OrderSummaries_{0}_", 42) removes "OrderSummaries_42_1" and "OrderSummaries_42_2".
        /// </summary>
        Task InvalidateMatchingAsync(string format, params object[] args);
    }
}
