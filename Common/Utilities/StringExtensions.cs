/*
 * Extension methods that reduce a string to allowed characters and trim it, and that swap
 * characters not allowed in file names for underscores.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace Common.Utilities
{
    public static class StringExtensions
    {
        // The server's protocol is XML: characters XML cannot carry are dropped
        public static string Clean(this string text)
        {
            if (text == null)
            {
                return null;
            }
            var builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // Tab, newline and carriage return are the only control characters kept. Surrogate
                // halves are kept, so characters above 0xFFFF survive.
                if (c == '\t' || c == '\n' || c == '\r' || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD) || char.IsSurrogate(c))
                {
                    builder.Append(c);
                }
            }
            // Trimming runs after filtering, so null gives null but text made only of whitespace
            // gives an empty string.
            return builder.ToString().Trim();
        }

        public static string SanitizePath(this string path)
        {
            // The added characters are replaced even where the platform allows them. Each bad
            // character becomes '_', so the length is kept, and a null path throws.
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(path.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
