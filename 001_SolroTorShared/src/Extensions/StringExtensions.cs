/*
 * Joins strings with a separator, comma by default, and returns an empty string for a null
 * sequence instead of throwing.
 */
using System.Collections.Generic;
using System.Text;

namespace SolroTor.Shared.Extensions
{
    public static class StringExtensions
    {
        public static string JoinStrings(this IEnumerable<string> strings, string inbetween = ",")
        {
            if (strings == null)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            var first = true;
            // The flag puts the separator only between items, and null items append nothing. E.g.
            // {"a", null, "b"} gives "a,,b".
            foreach (var str in strings)
            {
                if (!first)
                {
                    stringBuilder.Append(inbetween);
                }
                stringBuilder.Append(str);
                first = false;
            }
            return stringBuilder.ToString();
        }
    }
}
