namespace Common.Utilities
{
    // There is no crash-reporting back end here, so reporting never starts
    public static class CrashReporting
    {
        public static string AdditionalInfo { get; set; }

        public static bool Start(string appSecret)
        {
            return false;
        }
    }
}
