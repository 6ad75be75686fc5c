using System;

namespace Mobile.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Midnight at the start of the date's day, e.g. 5 March 14:30 gives 5 March 00:00.
        /// </summary>
        public static DateTime BeginningOfDay(this DateTime date)
        {
            return date.Date;
        }

        /// <summary>
        /// The last tick of the date's day, e.g. 5 March 14:30 gives 5 March 23:59:59.9999999.
        /// </summary>
        public static DateTime EndOfDay(this DateTime date)
        {
            return date.Date.AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// The first day of the date's month at midnight.
        /// </summary>
        public static DateTime BeginningOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
        }

        /// <summary>
        /// The last tick of the last day of the date's month, e.g. any day in February 2024 gives
        /// 29 February 2024 23:59:59.9999999, so every time on that day compares as inside the
        /// month.
        /// </summary>
        public static DateTime EndOfMonth(this DateTime date)
        {
            return date.BeginningOfMonth().AddMonths(1).AddTicks(-1);
        }
    }
}
