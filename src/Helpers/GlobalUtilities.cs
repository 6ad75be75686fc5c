using System;
using System.Globalization;

namespace Mobile.Core
{
    public static class GlobalUtilities
    {
        public enum AvatarType
        {
            Default
        }

        /// <summary>
        /// How long ago (or how far ahead) date is, seen from now, in the short form feeds use:
        /// "just now" under a minute, then "5m ago", "3h ago", "2d ago" up to a week, and the date
        /// itself beyond that ("Mar 5", with the year when it is not now's year). Dates after now
        /// read "in 5m", "in 3h", "in 2d".
        /// </summary>
        public static string GetFormattedTimeDifference(DateTime date, DateTime now)
        {
            var difference = now - date;
            var future = difference < TimeSpan.Zero;
            var span = future ? difference.Negate() : difference;

            string amount;
            if (span.TotalMinutes < 1)
                return "just now";
            else if (span.TotalHours < 1)
                amount = string.Format(CultureInfo.InvariantCulture, "{0}m", (int)span.TotalMinutes);
            else if (span.TotalDays < 1)
                amount = string.Format(CultureInfo.InvariantCulture, "{0}h", (int)span.TotalHours);
            else if (span.TotalDays < 7)
                amount = string.Format(CultureInfo.InvariantCulture, "{0}d", (int)span.TotalDays);
            else
                return date.Year == now.Year
                    ? date.ToString("MMM d", CultureInfo.CurrentCulture)
                    : date.ToString("MMM d, yyyy", CultureInfo.CurrentCulture);

            return future ? "in " + amount : amount + " ago";
        }

        /// <summary>
        /// The height of a number of text lines at a font size, with the usual 1.2 line spacing
        /// rounded up to whole units, e.g. size 16 gives 20 a line.
        /// </summary>
        public static double CalculateLineHeight(double fontSize, int lines)
        {
            return Math.Ceiling(fontSize * 1.2) * Math.Max(lines, 1);
        }

        /// <summary>
        /// The address of a customer's photo on the image service. Without cache the address gets
        /// a fresh query value each time, so an image changed a moment ago is fetched again
        /// instead of being served from an image cache.
        /// </summary>
        public static string GetCustomerAvatarUrl(int customerID, AvatarType type, bool cache)
        {
            var url = Services.Solnenia.SolneniaApi.ImageService().GetCustomerAvatarUrl(customerID, type.ToString().ToLowerInvariant());

            if (!cache)
                url += (url.Contains("?") ? "&" : "?") + "v=" + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);

            return url;
        }
    }
}
