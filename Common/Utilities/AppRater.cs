/*
 * Base for a rating prompt whose counters live in an AppRaterData settings object. The data is
 * loaded once in the constructor and saved after every event. Subclasses supply a score and a
 * minimum. ShouldShowRatingPopup returns true only when the score reaches that minimum and no
 * crash was recorded since the last AppLaunched call.
 */
namespace Common.Utilities
{
    public abstract class AppRater<T> : AppRaterBase where T : AppRaterData
    {
        protected AppRater(T data)
        {
            Data = data;
            Data.Load();
        }

        public T Data { get; }

        protected abstract int ComputeScore();

        protected abstract int MinimumScore { get; }

        public override void AppLaunched()
        {
            Data.CrashedThisRun = false;
            Data.Save();
        }

        public override void AppCrashed()
        {
            Data.CrashedThisRun = true;
            Data.Save();
        }

        public override void ReportOpened()
        {
            Data.ReportsOpened++;
            Data.Save();
        }

        public override void ReportActionTaken()
        {
            Data.ReportActionsTaken++;
            Data.Save();
        }

        public override bool ShouldShowRatingPopup()
        {
            return !Data.CrashedThisRun && ComputeScore() >= MinimumScore;
        }
    }
}
