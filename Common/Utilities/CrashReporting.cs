namespace Common.Utilities
{
    /// <summary>
    /// Crash reporting. The app has no crash-reporting back end here, so reporting never starts and errors go nowhere else.
    /// </summary>
    public static class CrashReporting
    {
        public static string AdditionalInfo { get; set; }

        /// <summary>Returns whether reporting started.</summary>
        public static bool Start(string appSecret)
        {
            return false;
        }
    }
}
