/*
 * Keeps a single settings instance, loaded by the static constructor before first use and saved on
 * request; VersionNumber is a plain static property beside it.
 */
namespace Common.Models
{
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

        public static string VersionNumber { get; set; }

        public static void SaveSettings()
        {
            Instance.Save();
        }
    }
}
