using System.Net;
using System.Text.RegularExpressions;

namespace Mobile.Core
{
    public static class StringExtensions
    {
        static readonly Regex BreakTags = new Regex(@"<\s*(br|/p|/div|/li)\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex Tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// Plain text from HTML: line breaks and the ends of paragraphs, blocks and list items
        /// become new lines, other tags are dropped and entities are decoded, e.g.
        /// "&lt;p&gt;Tom &amp;amp; Ann&lt;/p&gt;" gives "Tom &amp; Ann". Null stays null.
        /// </summary>
        public static string StripHtmlTags(this string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;

            var text = BreakTags.Replace(html, "\n");
            text = Tags.Replace(text, string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
