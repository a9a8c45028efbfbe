namespace Common.Utilities
{
    /// <summary>
    /// Short names for <see cref="Language"/>.
    /// </summary>
    public static class L
    {
        public static string T(string key, params object[] args)
        {
            return Language.Translate(key, args);
        }

        /// <summary>
        /// A text not yet in the language data: translated when it is there, never collected as untranslated.
        /// </summary>
        public static string UT(string key, params object[] args)
        {
            return Language.TranslateUncollected(key, args);
        }
    }
}
