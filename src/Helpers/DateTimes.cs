namespace Mobile.Core
{
    /// <summary>
    /// Date formats for bindings (Binding.StringFormat).
    /// </summary>
    public static class DateTimes
    {
        /// <summary>
        /// The date in the culture's long month-day-year form without the weekday, e.g. "March 5,
        /// 2024" in en-US.
        /// </summary>
        public const string MonthDayYearFormat = "{0:MMMM d, yyyy}";
    }
}
