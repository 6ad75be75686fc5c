using System;
using System.Text;

namespace Mobile.Core
{
    /// <summary>
    /// Placeholder ("lorem ipsum") text for layouts whose real copy is not written yet.
    /// </summary>
    public static class Greeking
    {
        static readonly string[] Sentences =
        {
            "Lorem ipsum dolor sit amet, consectetur adipiscing elit.",
            "Sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.",
            "Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat.",
            "Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur.",
            "Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum."
        };

        /// <summary>
        /// count paragraphs of placeholder text separated by blank lines. Each paragraph starts one
        /// sentence further along, so neighbouring paragraphs differ.
        /// </summary>
        public static string Paragraphs(int count)
        {
            var text = new StringBuilder();
            for (var paragraph = 0; paragraph < count; paragraph++)
            {
                if (paragraph > 0)
                    text.Append(Environment.NewLine).Append(Environment.NewLine);

                for (var sentence = 0; sentence < Sentences.Length; sentence++)
                {
                    if (sentence > 0)
                        text.Append(' ');
                    text.Append(Sentences[(paragraph + sentence) % Sentences.Length]);
                }
            }

            return text.ToString();
        }
    }
}
