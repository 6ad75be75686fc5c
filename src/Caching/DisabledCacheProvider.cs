/*
 * A cache provider that stores nothing. Setup, purge, clear, writes and invalidations do nothing,
 * and every lookup reports a miss.
 */
using System;
using System.Threading.Tasks;

namespace Mobile.Core.Caching
{
    public class DisabledCacheProvider : IDataCacheProvider
    {
        public void Initialize()
        {
        }

        public void Purge()
        {
        }

        public void Clear()
        {
        }

        /// <summary>
        /// Returns the same miss that SqliteCacheProvider gives for an absent key: Success false,
        /// default data, MinValue dates and a TTL of 0.
        /// </summary>
        public async Task<DataCacheResponse<T>> TryGetAsync<T>(string key)
        {
            return new DataCacheResponse<T>()
            {
                Success = false,
                Data = default(T),
                CreatedDate = DateTime.MinValue,
                ServerDate = DateTime.MinValue,
                TTL = 0
            };
        }

        public async Task PutAsync<T>(string key, long secondsToLive, T o)
        {
        }

        public async Task InvalidateAsync(string key)
        {
        }

        public async Task InvalidateMatchingAsync(string key)
        {
        }
    }
}
