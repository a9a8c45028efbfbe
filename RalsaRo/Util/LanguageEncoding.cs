using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;
using System.Text;

namespace RalsaRo.Util
{
    /// <summary>
    /// A translation key plus indexed arguments, serialised one value per line, e.g. Encode("A.B",
    /// 5, "x") gives key="A.B", 0=5 and 1="x" on three lines. Only string, int and DateTime
    /// arguments are supported.
    /// </summary>
    public class LanguageEncoding
    {
        /// <summary>
        /// A null instance converts to an empty string rather than throwing.
        /// </summary>
        public static implicit operator string (LanguageEncoding v)
        {
            return v?.ToString() ?? "";
        }

        public string Key;

        public Dictionary<int, object> Arguments = new Dictionary<int, object>();

        public bool IsEncoded;

        public override string ToString()
        {
            // Strings are quoted with newlines escaped so each value stays on one line, because
            // Decode splits on '\n'. With no arguments, TrimEnd leaves only the key line.
            StringBuilder sb = new StringBuilder("key=" + Serialize(Key) + "\n");
            sb.Append(string.Join("\n", Arguments.Select(a => (a.Key.ToString() + "=" + Serialize(a.Value)))));
            return sb.ToString().TrimEnd(new char[] { '\n' });
        }

        /// <summary>
        /// This function encodes the language key and additional arguments into a string.
        /// This string will be decoded using Decode and formated using format.
        /// This is done in two phases (Encode + format) due to some potential complications with caching and user configurated localization.
        /// (It also makes it easier inside the validation report to handle logic based on the Key without having to know about the added format - Imagine stripping formating from a html document.)
        /// 
        /// The link between language key and message is located on Calbedex flow at each locaiton by calling -"Encode"- followed later by -"Decode + Format".
        /// </summary>
        /// <param name="key">Language key in dot notation into the language resource. Example: ValidationReport.ValidationMessageFormatStoryCAReferenceSpaceIssue</param>
        /// <param name="arguments">Addtional Arguments passed in encoded format. Avoid parsing lists here - use a seperate key for formating a list. For complex objects only primitives types must be used in the encoding.</param>
        /// <returns>An encoding that can be used to later decode the encoding, identify the key and format and translate the final text.</returns>
        public static LanguageEncoding Encode(string key, params object[] arguments)
        {
            LanguageEncoding transform = new LanguageEncoding() { Key = key };

            int index = 0;
            // Truncated dates are written back into arguments so the round-trip check compares the
            // truncated value. An array passed directly by the caller is changed.
            foreach (var argument in arguments.ToArray())
            {
                if (argument is DateTime)
                {
                    DateTime dtNotValidWithoutSeconds = (DateTime)(argument);
                    // Sub-seconds are dropped because the "s" format keeps whole seconds only, and
                    // the result has Kind Unspecified.
                    DateTime newDateTime = new DateTime(dtNotValidWithoutSeconds.Year, dtNotValidWithoutSeconds.Month, dtNotValidWithoutSeconds.Day, dtNotValidWithoutSeconds.Hour, dtNotValidWithoutSeconds.Minute, dtNotValidWithoutSeconds.Second);
                    arguments[index] = newDateTime;
                    transform.Arguments.Add(index, newDateTime);
                }
                else
                {
                    transform.Arguments.Add(index, argument);
                }
                index++;
            }

            // The encoding must decode back to the same key and arguments, otherwise
            // ArgumentException. For example, a key containing a newline decodes to its escaped
            // form and fails here.
            string encoded = transform.ToString(); ;
            LanguageEncoding transformRev = Decode(encoded);
            if (transformRev.IsEncoded == false)
            {
                throw new ArgumentException("Could not encode and decode to the same: " + encoded);
            }
            if (transformRev.Key != key)
            {
                throw new ArgumentException("Could not encode and decode to the same: " + encoded);
            }
            foreach (var revArg in transformRev.Arguments)
            {
                // Strings are compared in escaped form because Deserialize does not unescape.
                object v = arguments[revArg.Key];
                if (v is string)
                {
                    v = EncodeString((string)v);
                }
                if (v.Equals(revArg.Value) == false)
                {
                    throw new ArgumentException("Could not encode and decode to the same: " + encoded);
                }
            }
            return transform;
        }

        /// <summary>
        /// Re-creates the encoding from an encoded format
        /// </summary>
        /// <param name="encodedText">an encoding as created by ToString</param>
        public static LanguageEncoding Decode(string encodedText)
        {
            // Text not starting with key=" comes back as Key with IsEncoded false, so Format
            // passes it through untouched.
            if (encodedText.StartsWith("key=\"") == false) //Anything that empty or it's not supposed to be a transformable string.
            {
                return new LanguageEncoding() { Key = encodedText };
            }

            string[] lines = encodedText.Split(new char[] { '\n' });
            string key = null;
            Dictionary<int, object> args = new Dictionary<int, object>();

            foreach (var line in lines)
            {
                // A line without a name before '=' makes the whole text plain. A value that is not
                // quoted, date(...) or an int throws NotImplementedException instead.
                var kvp = SplitKeyValue(line);
                if (kvp == null)
                {
                    //Annotated is only interresting if a key is present and if all maps fine. Otherwise it's just a string.
                    return new LanguageEncoding() { Key = encodedText };
                }

                if (kvp.Value.Key == "key")
                {
                    key = (string)kvp.Value.Value;
                }
                else
                {
                    int index;
                    // Lines named neither "key" nor an integer are ignored. A repeated index makes
                    // the whole text plain.
                    if (int.TryParse(kvp.Value.Key, out index))
                    {
                        if (args.ContainsKey(index))
                        {
                            return new LanguageEncoding() { Key = encodedText };
                        }
                        var val = kvp.Value.Value;
                        args.Add(index, val);
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(key))
            {
                return new LanguageEncoding() { Key = encodedText };
            }
            return new LanguageEncoding() { Key = key, Arguments = args, IsEncoded = true };
        }


        /// <summary>
        /// The custom encoding format only allows values to be specified using a single line.
        /// If multi-line, especially the message it self is required we must do a two phase decode. Large multi-line arguments are not recommended.
        /// </summary>
        /// <param name="languageEncoding"></param>
        /// <returns></returns>
        public static string[] SplitEncodingToMessageAndArgs(LanguageEncoding languageEncoding)
        {
            // Returns the key line and the argument lines. The second part is empty or starts with
            // '\n', so joining the two gives the ToString form. A Key already in key=" form, as
            // Decode leaves unencoded text, is kept as is.
            string key = languageEncoding.Key;
            if (key.StartsWith("key=\"") == false)
            {
                key = "key=" + Serialize(key);
            }

            string args = "";
            if (languageEncoding.Arguments.Count() > 0)
            {
                args = "\n" + string.Join("\n", languageEncoding.Arguments.Select(a => (a.Key.ToString() + "=" + Serialize(a.Value))));
            }
            return new string[] { key, args };
        }

        private static IEnumerable<string> ConvertToString(IEnumerable<object> arguments)
        {
            foreach (var a in arguments)
            {
                yield return ConvertToString(a);
            }
        }

        private static string ConvertToString(object argument)
        {
            if (argument is string)
            {
                return (string)argument;
            }
            else if (argument is int)
            {
                return ((int)argument).ToString();
            }
            else if (argument is DateTime)
            {
                DateTime dt = (DateTime)(argument);
                string dts = dt.ToString("s");
                return "date(" + dts + ")";
            }
            // Any type other than string, int or DateTime throws.
            throw new NotImplementedException();
        }

        private static KeyValuePair<string, object>? SplitKeyValue(string line)
        {
            // Index 0 rejects a line with an empty name, and -1 a line with no '='.
            int index = line.IndexOf("=");
            if (index <= 0)
            {
                return null;
            }
            string keyString = line.Substring(0, index);
            var val = Deserialize(line.Substring(index + 1));
            if (val == null)
            {
                return null;
            }
            return new KeyValuePair<string, object>(keyString, val);
        }

        private static object Deserialize(string val)
        {

            if (val.StartsWith("\"") && val.EndsWith("\"")) // Yes, we are storing the key inside the string as well.
            {
                if (val.Contains("\n"))
                {
                    return null;
                }
                string r = val.Substring(1, val.Length - 2);
                return r;
            }
            else if (val.StartsWith("date(") && val.EndsWith(")"))
            {
                int l = "date(".Length;
                // Strips "date(" and ")" and parses the yyyy-MM-ddTHH:mm:ss text.
                return DateTime.ParseExact(val.Substring(l, val.Length - 1 - l), "s", CultureInfo.InvariantCulture);
            }
            else if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedInt))
            {
                return parsedInt;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        private static string Serialize(object val)
        {
            if (val == null)
            {
                // Rejecting null here means every stored argument serialises to text.
                throw new ArgumentNullException("The value cannot be null, specify an empty value");
            }
            else if (val is string)
            {
                return Serialize((string)val);
            }
            else if (val is DateTime)
            {
                return Serialize((DateTime)val);
            }
            else if (val is int)
            {
                return ((int)val).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                throw new NotImplementedException();
            }
        }



        private static string Serialize(DateTime val)
        {
            string toString = val.ToString("s");
            return "date(" + toString + ")";
        }

        private static string Serialize(string val)
        {
            string encoded = EncodeString(val);
            return '"' + encoded + '"';
        }

        private static string EncodeString(string value)
        {
            // CRLF is collapsed first so it yields a single escape: "a\r\nb" becomes a, backslash,
            // n, b.
            return value.Replace("\r\n", "\n").Replace("\n", "\\n");
        }

        public string Format(string translatedKey)
        {
            return Format(translatedKey, null);
        }

        /// <summary>
        /// Unencoded instances return translatedKey unchanged, even when it is null. Arguments are
        /// passed in index order, so gaps shift placeholders: indices 0 and 2 become {0} and {1}.
        /// </summary>
        public string Format(string translatedKey, Func<object, string> argumentFormatter)
        {
            if (IsEncoded == false)
            {
                return translatedKey;
            }
            if (string.IsNullOrEmpty(translatedKey))
            {
                throw new ArgumentException("no translated key supplied. Use languageEncoding.Key key if necessary");
            }
            argumentFormatter = argumentFormatter ?? DefaultArgumentFormatter;

            var sortedStrings = Arguments.OrderBy(a => a.Key).Select(a => (argumentFormatter(a.Value)));
            return string.Format(translatedKey, sortedStrings.Cast<object>().ToArray());
        }

        /// <summary>
        /// DateTime arguments throw here, so messages with dates need their own formatter.
        /// </summary>
        private string DefaultArgumentFormatter(object value)
        {
            if (value is DateTime)
            {
                throw new NotImplementedException();
            }
            else
            {
                return value.ToString();
            }

        }
    }
}
