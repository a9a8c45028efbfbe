namespace Common.Utilities
{
    /// <summary>
    /// Decides when to ask the user to rate the app: after enough use, and not in a run that crashed.
    /// </summary>
    public abstract class AppRaterBase
    {
        public abstract void AppLaunched();

        public abstract void AppCrashed();

        public abstract void ReportOpened();

        public abstract void ReportActionTaken();

        public abstract bool ShouldShowRatingPopup();
    }
}
