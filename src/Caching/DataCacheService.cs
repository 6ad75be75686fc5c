using System;
using System.Threading.Tasks;

namespace Mobile.Core.Caching
{
    /// <summary>
    /// Cache over an IDataCacheProvider. An entry is valid until CreatedDate + TTL seconds, judged
    /// against the provider's ServerDate; a TTL of 0 or less never expires. An expired or missing
    /// entry is fetched again and replaced. A fetch that throws stores nothing and the exception
    /// reaches the caller; a null result is answered but not stored.
    /// </summary>
    public class DataCacheService : IDataCache
    {
        private readonly IDataCacheProvider provider;
        private readonly object gate = new object();
        private bool initialized;

        public DataCacheService(IDataCacheProvider provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// The provider, initialized (expired entries purged) on first use rather than in the
        /// constructor, so creating the service never touches the store before the platform has
        /// set it up. A failed initialization is tried again on the next use.
        /// </summary>
        private IDataCacheProvider Provider
        {
            get
            {
                lock (gate)
                {
                    if (!initialized)
                    {
                        provider.Initialize();
                        initialized = true;
                    }
                }
                return provider;
            }
        }

        public Task<T> GetAsync<T>(string key, Func<Task<T>> fetch)
        {
            return GetOrFetchAsync(key, DataCacheConfig.SecondsToLive, fetch);
        }

        /// <summary>
        /// An interval of zero or less (e.g. Seconds(0) in the last second before midnight) fetches
        /// without caching.
        /// </summary>
        public async Task<T> GetAsync<T>(string key, CacheInterval ttl, Func<Task<T>> fetch)
        {
            if (ttl.TotalSeconds <= 0)
            {
                return await fetch();
            }
            return await GetOrFetchAsync(key, ttl.TotalSeconds, fetch);
        }

        private async Task<T> GetOrFetchAsync<T>(string key, long secondsToLive, Func<Task<T>> fetch)
        {
            var cached = await Provider.TryGetAsync<T>(key);
            if (cached.Success && !IsExpired(cached))
            {
                return cached.Data;
            }

            var data = await fetch();
            if (data != null)
            {
                await Provider.PutAsync(key, secondsToLive, data);
            }
            return data;
        }

        private static bool IsExpired<T>(DataCacheResponse<T> cached)
        {
            return cached.TTL > 0 && cached.ServerDate >= cached.CreatedDate.AddSeconds(cached.TTL);
        }

        public Task InvalidateAsync(string key)
        {
            return Provider.InvalidateAsync(key);
        }

        public Task InvalidateAsync(string format, params object[] args)
        {
            return Provider.InvalidateAsync(string.Format(format, args));
        }

        public Task InvalidateMatchingAsync(string format, params object[] args)
        {
            return Provider.InvalidateMatchingAsync(string.Format(format, args));
        }
    }
}
