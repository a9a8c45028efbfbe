/*
 * Short forwarders to Language. T records keys that have no translation, while UT looks them up
 * the same way without recording them.
 */
namespace Common.Utilities
{
    public static class L
    {
        public static string T(string key, params object[] args)
        {
            return Language.Translate(key, args);
        }

        public static string UT(string key, params object[] args)
        {
            return Language.TranslateUncollected(key, args);
        }
    }
}
