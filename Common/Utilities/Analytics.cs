namespace Common.Utilities
{
    // There is no analytics back end here: nothing is sent
    public static class Analytics
    {
        public static void Initialize(string trackingId, string appId, string appName, string appVersion)
        {
        }
    }
}
