// Stand-in for the Xamarin Insights SDK (analytics and crash reports), which can't be had here:
// a plain stand-in that writes what the app reports to the log (standard error).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin
{
    public static class Insights
    {
        public enum Severity
        {
            Warning,
            Error
        }

        public static void Identify(string uid, IDictionary<string, string> table)
        {
            Write("identify " + uid, table);
        }

        public static void Identify(string uid, string key, string value)
        {
            Write("identify " + uid, new Dictionary<string, string> { { key, value } });
        }

        public static void Track(string trackIdentifier, IDictionary<string, string> table = null)
        {
            Write("track " + trackIdentifier, table);
        }

        public static void Report(Exception exception, IDictionary<string, string> extraData = null, Severity warningLevel = Severity.Warning)
        {
            Write(warningLevel.ToString().ToLowerInvariant() + " " + exception, extraData);
        }

        private static void Write(string text, IDictionary<string, string> table)
        {
            var details = table == null ? string.Empty : " " + string.Join(", ", table.Select(c => c.Key + "=" + c.Value));
            Console.Error.WriteLine("[insights] " + text + details);
        }
    }
}
