/*
 * Keeps the current translation table and returns the translation of an English key, or the key
 * itself when none exists; arguments are formatted in afterwards. LoadFromString saves the raw
 * text to a file per language under the platform root folder, parses it, and swaps in the new
 * table whole. Readers therefore never see a half-filled table. Keys missing from a non-empty
 * table are collected for UntranslatedKeys, and that collection starts over on each load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.DependencyServices;

namespace Common.Utilities
{
    // The server sends the translations one a line, "English"="translation", a line break inside a text written as \n
    public static class Language
    {
        const string Separator = "\"=\"";

        /// <summary>
        /// Only ever replaced, never changed in place; Lookup copies the reference once so that it
        /// reads a single table.
        /// </summary>
        static Dictionary<string, string> texts = new Dictionary<string, string>();
        /// <summary>
        /// Every access locks on the set itself.
        /// </summary>
        static readonly HashSet<string> untranslatedKeys = new HashSet<string>();

        public static IEnumerable<string> UntranslatedKeys
        {
            get
            {
                lock (untranslatedKeys)
                {
                    // Returns a copy, so callers can enumerate it while lookups keep adding keys.
                    return untranslatedKeys.ToList();
                }
            }
        }

        public static string Translate(this string key, params object[] args)
        {
            return Format(Lookup(key, true), args);
        }

        public static string T(this string key, params object[] args)
        {
            return Translate(key, args);
        }

        public static string TranslateNumber(int value, string singular, string pluralFormat)
        {
            // A value of 1 gives the translated singular. A value of 3 with "{0} files" gives the
            // translated format filled with 3.
            return value == 1 ? Translate(singular) : Translate(pluralFormat, value);
        }

        internal static string TranslateUncollected(string key, params object[] args)
        {
            return Format(Lookup(key, false), args);
        }

        public static void LoadFromString(string languageCode, string data)
        {
            SaveLanguageFile(languageCode, data);
            var loaded = new Dictionary<string, string>();
            foreach (var line in (data ?? "").Split('\n'))
            {
                // Trimming \r also accepts Windows line endings.
                var entry = line.Trim('\r');
                // The first separator splits the line, so a key cannot contain "=" but a value
                // can.
                int separator = entry.IndexOf(Separator, StringComparison.Ordinal);
                // A line must start and end with a quote and contain the separator; blank or other
                // lines are skipped. "Open"="Abrir" gives the key Open and the value Abrir.
                if (entry.Length < 2 || entry[0] != '"' || entry[entry.Length - 1] != '"' || separator < 0)
                {
                    continue;
                }
                var key = Unescape(entry.Substring(1, separator - 1));
                // The value starts after the separator and stops one character short of the end,
                // which drops the closing quote.
                var value = Unescape(entry.Substring(separator + Separator.Length, entry.Length - separator - Separator.Length - 1));
                // If a key repeats, its last value wins.
                loaded[key] = value;
            }
            texts = loaded;
            lock (untranslatedKeys)
            {
                untranslatedKeys.Clear();
            }
        }

        public static void SaveLanguageFile(string languageCode, string data)
        {
            DependencyServiceFactory.FileSystem.WriteAllBytes(GetLanguageFilePath(languageCode), Encoding.UTF8.GetBytes(data ?? ""));
        }

        public static bool TryLoadFromSavedLanguageFile(string languageCode)
        {
            var fileSystem = DependencyServiceFactory.FileSystem;
            var path = GetLanguageFilePath(languageCode);
            if (!fileSystem.FileExists(path))
            {
                return false;
            }
            // Loading also writes the same text back to the same file.
            LoadFromString(languageCode, Encoding.UTF8.GetString(fileSystem.ReadAllBytes(path)));
            return true;
        }

        static string GetLanguageFilePath(string languageCode)
        {
            return Path.Combine(DependencyServiceFactory.FileSystem.RootFolderPath, "Language_" + languageCode + ".txt");
        }

        static string Lookup(string key, bool collectUntranslated)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            var current = texts;
            if (current.TryGetValue(key, out string translated))
            {
                return translated;
            }
            // Nothing is collected while the table is empty, as before any language is loaded.
            if (collectUntranslated && current.Count > 0)
            {
                lock (untranslatedKeys)
                {
                    untranslatedKeys.Add(key);
                }
            }
            return key;
        }

        static string Format(string text, object[] args)
        {
            // Without arguments the text is returned as is, so its braces need no escaping. With
            // arguments, string.Format throws on a bad placeholder.
            return args == null || args.Length == 0 || text == null ? text : string.Format(text, args);
        }

        static string Unescape(string text)
        {
            // Only \n is turned back into a line break; any other backslash stays as written.
            return text.Replace("\\n", "\n");
        }
    }
}
