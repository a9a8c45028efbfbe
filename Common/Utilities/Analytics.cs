namespace Common.Utilities
{
    /// <summary>
    /// Usage analytics. There is no analytics back end here: nothing is sent.
    /// </summary>
    public static class Analytics
    {
        public static void Initialize(string trackingId, string appId, string appName, string appVersion)
        {
        }
    }
}
