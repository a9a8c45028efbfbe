/*
 * Offers static helpers that show an alert on the main thread and pass share and haptic feedback
 * requests on to the platform IAppUtils service.
 */
using System;
using Xamarin.Forms;

namespace Common.DependencyServices
{
    public static class AppUtils
    {
        public static void DisplayAlert(string title, string message = null, Action closed = null)
        {
            // The closed callback runs after the alert is dismissed, or straight away when there
            // is no current page to show it on.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var page = Utilities.CalbedexUtil.GetCurrentPage();
                if (page != null)
                {
                    await page.DisplayAlert(title, message, Utilities.L.T("OK"));
                }
                closed?.Invoke();
            });
        }

        public static void OpenShareSheet(string fileName, string localFilePath, bool deleteAfterSharing)
        {
            DependencyServiceFactory.AppUtils.OpenShareSheet(fileName, localFilePath, deleteAfterSharing);
        }

        public static void PerformHapticFeedback()
        {
            DependencyServiceFactory.AppUtils.PerformHapticFeedback();
        }
    }
}
