/*
 * Factories turn days, hours, minutes or seconds into a count of seconds that converts implicitly
 * to long. A zero or negative count gives an interval that the cache fetches through without
 * storing.
 */
namespace Mobile.Core
{
    /// <summary>
    /// How long a cached value stays valid, in whole seconds; e.g. CacheInterval.Hours(6) is
    /// 21600 seconds.
    /// </summary>
    public struct CacheInterval
    {
        public long TotalSeconds { get; }

        private CacheInterval(long seconds)
        {
            TotalSeconds = seconds;
        }

        public static CacheInterval Days(int days)
        {
            // The long literal makes the product a long, so Days(30) gives 2,592,000 without int
            // overflow; Hours and Minutes work the same way.
            return new CacheInterval(days * 86400L);
        }

        public static CacheInterval Hours(int hours)
        {
            return new CacheInterval(hours * 3600L);
        }

        public static CacheInterval Minutes(int minutes)
        {
            return new CacheInterval(minutes * 60L);
        }

        public static CacheInterval Seconds(int seconds)
        {
            return new CacheInterval(seconds);
        }

        public static implicit operator long(CacheInterval interval)
        {
            return interval.TotalSeconds;
        }
    }
}
