using Common.Models;

namespace Common.Utilities
{
    /// <summary>
    /// The use counted by an <see cref="AppRater{T}"/>, kept between runs.
    /// </summary>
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
