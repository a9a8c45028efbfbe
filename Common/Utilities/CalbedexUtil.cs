/*
 * Shared static helpers. They hold brand colours and card text sizes, a settable rating-prompt
 * object, and error reporting that writes to the debug output before passing the text to
 * ReportErrorFunction. They also provide a case-insensitive word search over texts, a lookup of
 * the page now on top, and a toast through the platform AppUtils service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.DependencyServices;
using Xamarin.Forms;

namespace Common.Utilities
{
    public static class CalbedexUtil
    {
        #region Colours and sizes

        public static Color CalbedexGreenColor { get; } = Color.FromHex("#5BA630");
        public static Color CalbedexDarkGreenColor { get; } = Color.FromHex("#3F7A1E");
        public static Color CalbedexBackgroundColor { get; } = Color.FromHex("#F2F2F2");
        public static Color ErrorColor { get; } = Color.FromHex("#D0342C");
        public static Color InfoColor { get; } = Color.FromHex("#2F80C4");
        public static Color InternalColor { get; } = Color.FromHex("#FFF4C2");
        public static Color LighterGray { get; } = Color.FromHex("#E6E6E6");

        public static Color CardTitleColor { get; } = Color.FromHex("#222222");
        public static Color CardKeyColor { get; } = Color.FromHex("#8A8A8A");
        public static Color CardValueColor { get; } = Color.FromHex("#222222");
        public static Color CardUndefinedValueColor { get; } = Color.FromHex("#B0B0B0");
        public static Color CardSubheaderColor { get; } = Color.FromHex("#5A5A5A");
        public static Color CardSecondaryColor { get; } = Color.FromHex("#8A8A8A");

        public static double CardTitleSize => 18;
        public static double CardValueSize => 16;
        public static double CardKeySize => 13;
        public static double CardSubheaderSize => 14;
        public static double CardSecondarySize => 13;

        public static double AndroidTopOffset => 8;

        /// <summary>
        /// Depends only on the platform, not on the device model: 34 on iOS and 0 elsewhere.
        /// </summary>
        public static double IPhoneXVerticalOffset => Device.RuntimePlatform == Device.iOS ? 34 : 0;

        #endregion

        /// <summary>
        /// Null until it is assigned, so callers need to check it before use.
        /// </summary>
        public static AppRaterBase AppRater { get; set; }

        /// <summary>
        /// Receives each reported error text; any exception it throws is dropped in
        /// ReportError(string).
        /// </summary>
        public static Action<string> ReportErrorFunction { get; set; }

        public static string NoDrawingsToBrowseMessage => L.T("There are no drawings to browse");

        #region Error reporting

        /// <summary>
        /// A null exception reports nothing. Extra info strings are added after the exception text,
        /// one per line.
        /// </summary>
        public static void ReportError(this Exception exception, params string[] info)
        {
            if (exception == null)
            {
                return;
            }
            var text = exception.ToString();
            if (info != null && info.Length > 0)
            {
                text += "\n" + string.Join("\n", info);
            }
            ReportError(text);
        }

        public static void ReportError(Task task)
        {
            // Reports the innermost cause of the task's AggregateException. A null task, or a task
            // without an exception, passes null, which the exception overload ignores.
            ReportError(task?.Exception?.GetBaseException());
        }

        public static void ReportError(string error)
        {
            System.Diagnostics.Debug.WriteLine(error);
            try
            {
                // Error reporting must not throw, so a failing reporter's exception is dropped.
                ReportErrorFunction?.Invoke(error);
            }
            catch (Exception)
            {
            }
        }

        public static string GetErrorText()
        {
            // Only a definite false from the connectivity check gives "No connection". A missing
            // service (null) or true gives the generic load error.
            return DependencyServiceFactory.AppUtils?.IsInternetAvailable() == false
                ? L.T("No connection")
                : L.T("The data could not be loaded");
        }

        #endregion

        public static bool ContainsWords(this string searchString, params string[] texts)
        {
            // A null separator splits on any whitespace.
            var words = (searchString ?? "").ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var lowerTexts = (texts ?? new string[0]).Where(t => !string.IsNullOrEmpty(t)).Select(t => t.ToLowerInvariant()).ToList();
            // Every search word must appear inside at least one text. "pump room" matches the
            // texts "Pump 3" and "Boiler room" together, but not "Pump 3" alone. An empty search
            // has no words, so it matches everything.
            return words.All(word => lowerTexts.Any(t => t.Contains(word)));
        }

        public static Page GetCurrentPage()
        {
            var mainPage = Application.Current?.MainPage;
            if (mainPage == null)
            {
                return null;
            }
            // The topmost modal page wins over the main page. From there, each container's
            // CurrentPage is followed down to the innermost page.
            var page = mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// Returns a task that is already complete, so awaiting it does not wait for the toast to
        /// be shown.
        /// </summary>
        public static Task ShowToast(string message)
        {
            DependencyServiceFactory.AppUtils.ShowToast(message);
            return Task.CompletedTask;
        }
    }
}
