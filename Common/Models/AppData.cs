namespace Common.Models
{
    /// <summary>
    /// What the app remembers about itself between runs.
    /// </summary>
    public class AppData : SettingsBase
    {
        static readonly AppData Instance = new AppData();

        static AppData()
        {
            Instance.Load();
        }

        AppData() : base(typeof(AppData))
        {
        }

        /// <summary>The version that ran last; null before the first run.</summary>
        public static string VersionNumber { get; set; }

        public static void SaveSettings()
        {
            Instance.Save();
        }
    }
}
