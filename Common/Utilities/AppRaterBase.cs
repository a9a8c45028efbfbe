/*
 * Abstract contract for the app events that feed a rating prompt, and for the decision whether to
 * show that prompt now.
 */
namespace Common.Utilities
{
    public abstract class AppRaterBase
    {
        public abstract void AppLaunched();

        public abstract void AppCrashed();

        public abstract void ReportOpened();

        public abstract void ReportActionTaken();

        public abstract bool ShouldShowRatingPopup();
    }
}
