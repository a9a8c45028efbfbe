/*
 * Holds app-wide helpers: a group-header template for lists, URL and file-path checks, and a
 * string hash that is the same on every run. It also opens a database under the app's root or
 * cache folder, opens the support page and builds a text of version and account details.
 */
using System;
using System.IO;
using Common.Caching;
using Common.DependencyServices;
using Common.Models;
using Xamarin.Forms;

namespace Common.Utilities
{
    public static class Utilities
    {
        const string SupportUrl = "https://www.calbedex.com/support";

        /// <summary>
        /// Each group header is a text cell bound to the group's Name, shown in the card secondary
        /// colour.
        /// </summary>
        public static DataTemplate ListGroupHeaderTemplate { get; } = new DataTemplate(() =>
        {
            var cell = new TextCell { TextColor = CalbedexUtil.CardSecondaryColor };
            cell.SetBinding(TextCell.TextProperty, nameof(ViewModels.ItemGroup.Name));
            return cell;
        });

        // Local hosts (loopback and private networks) serve plain http
        public static string HTTPSify(this string url)
        {
            if (url == null || !url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && IsLocalHost(uri.Host))
            {
                return url;
            }
            return "https://" + url.Substring("http://".Length);
        }

        // string.GetHashCode differs from run to run; names of files and settings made from a text need the same hash
        public static int GetStableHashCode(this string text)
        {
            unchecked
            {
                // Each character is xor-ed into the hash and the hash is then multiplied. The
                // multiply wraps inside unchecked, and a null text throws.
                int hash = (int)2166136261;
                foreach (char c in text)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        static bool IsLocalHost(string host)
        {
            if (host == "localhost" || host.StartsWith("127.") || host.StartsWith("10.") || host.StartsWith("192.168."))
            {
                return true;
            }
            var parts = host.Split('.');
            return parts.Length == 4 && parts[0] == "172" && int.TryParse(parts[1], out int second) && second >= 16 && second <= 31;
        }

        public static ExtendedSQLiteConnection GetDatabase(string name, bool inCacheFolder)
        {
            var fileSystem = DependencyServiceFactory.FileSystem;
            return new ExtendedSQLiteConnection(Path.Combine(inCacheFolder ? fileSystem.CacheFolderPath : fileSystem.RootFolderPath, name));
        }

        public static void OpenSupport()
        {
            Device.OpenUri(new Uri(SupportUrl));
        }

        public static string GetAppDetails()
        {
            // Lines are joined with "\n". The version is always shown. The customer name, or the
            // ID when there is no name, is shown only when a customer ID is set. The email is
            // shown only when a user is logged in.
            var details = L.T("Version") + ": " + VersionCheckBase.AppVersion;
            if (!string.IsNullOrEmpty(UserData.CustomerID))
            {
                details += "\n" + L.T("Customer") + ": " + (UserData.CustomerName ?? UserData.CustomerID);
            }
            if (UserData.IsLoggedIn)
            {
                details += "\n" + L.T("User") + ": " + UserData.Email;
            }
            return details;
        }

        public static bool IsValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsFile(string url)
        {
            return url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
        }

        public static string RemoveFileProtocol(string url)
        {
            return IsFile(url) ? url.Substring("file://".Length) : url;
        }

        public static void LowerChild(this Layout<View> layout, View child)
        {
            layout.LowerChild(child);
        }

        public static Thickness Add(Thickness a, Thickness b)
        {
            return new Thickness(a.Left + b.Left, a.Top + b.Top, a.Right + b.Right, a.Bottom + b.Bottom);
        }
    }
}
