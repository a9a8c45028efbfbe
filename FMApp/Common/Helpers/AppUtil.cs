/*
 * Converts between enum values and their display strings by scanning every member of the enum
 * type. Parsing compares translated or raw member names, formatting compares member equality, and
 * a caller-supplied default covers anything unmatched.
 */
using Common.Utilities;
using System;
namespace FMApp.Common.Helpers
{
    internal class AppUtil
    {
        public static T StringToEnum<T>(string s, T defaultValue, bool translated = true) {
            // The first member whose name, translated when requested, equals s exactly wins;
            // string == is ordinal, so case must match.
            foreach (T category in Enum.GetValues(typeof(T))) {
                string value = category.ToString();
                if (translated) {
                    value = Language.Translate(value);
                }
                if (value == s) {
                    return category;
                }
            }
            return defaultValue;
        }

        public static string EnumToString<T>(T e, T defaultValue) {
            // Null input, non-enum input and values that match no declared member (such as an
            // out-of-range cast integer) all yield defaultValue's name.
            if (e == null) {
                return defaultValue.ToString();
            }
            if (!(e is Enum)) {
                return defaultValue.ToString();
            }
            foreach (T category in Enum.GetValues(typeof(T))) {
                if (category.Equals(e)) {
                    return category.ToString();
                }
            }
            return defaultValue.ToString();
        }
    }
}
