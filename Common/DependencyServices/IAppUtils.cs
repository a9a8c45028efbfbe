/*
 * Declares the platform services for connectivity, device size and model, safe-area insets, text
 * measuring, MD5 hashing, clipboard, sharing, haptics and toasts.
 */
using Xamarin.Forms;

namespace Common.DependencyServices
{
    public interface IAppUtils
    {
        bool IsInternetAvailable();

        Size GetDeviceDimensions();

        string GetDeviceModel();

        Thickness GetSafeAreaInset(bool includeNavigationBar = true);

        Size MeasureTextSize(string text, double textSize);

        string HashMD5(string text);

        void CopyToClipboard(string text);

        void OpenShareSheet(string fileName, string localFilePath, bool deleteAfterSharing);

        void PerformHapticFeedback();

        void ShowToast(string message);
    }
}
