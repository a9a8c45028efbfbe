/*
 * Counters behind the rating prompt, persisted through SettingsBase. Passing null makes
 * SettingsBase look for static members on this type itself.
 */
using Common.Models;

namespace Common.Utilities
{
    public class AppRaterData : SettingsBase
    {
        public AppRaterData() : base(null)
        {
        }

        public int ReportsOpened { get; set; }

        public int ReportActionsTaken { get; set; }

        public bool CrashedThisRun { get; set; }
    }
}
