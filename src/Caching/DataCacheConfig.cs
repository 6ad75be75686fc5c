namespace Mobile.Core.Caching
{
    public static class DataCacheConfig
    {
        /// <summary>
        /// Lifetime in seconds of an entry cached without an interval. 0 (the default) means such
        /// an entry never expires; it is kept until it is invalidated or the cache is cleared.
        /// </summary>
        public static long SecondsToLive { get; set; } = 0;
    }
}
