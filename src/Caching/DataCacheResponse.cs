/*
 * Carries the result of one cache lookup: a hit flag, the stored value, its timestamps and its
 * lifetime in seconds.
 */
using System;

namespace Mobile.Core.Caching
{
    public class DataCacheResponse<T>
    {
        public bool Success { get; set; }
        public T Data { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ServerDate { get; set; }
        public long TTL { get; set; }
    }
}
