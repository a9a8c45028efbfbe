// Stand-in for smaller parts of Mono.Android: Android.Net.Uri, Android.Locations, Android.Provider settings, Android.Manifest permissions, the framework's Android.Resource ids, Android.Database and Android.Animation.
using System;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        System.Uri Parsed => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u : null;

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public string Host => Parsed?.Host;
        /// <summary>
        /// A relative or unparsable string gives null here, where Android still returns its decoded
        /// path; LastPathSegment follows it.
        /// </summary>
        public string Path => Parsed == null ? null : System.Uri.UnescapeDataString(Parsed.AbsolutePath);
        public string LastPathSegment => Path?.TrimEnd('/').Split('/')[^1];
        /// <summary>
        /// With no query this gives an empty string, where Android gives null, and the query stays
        /// percent-encoded, where Android decodes it.
        /// </summary>
        public string Query => Parsed?.Query.TrimStart('?');

        public string GetQueryParameter(string key)
        {
            foreach (var pair in (Query ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                if (System.Uri.UnescapeDataString(parts[0]) == key)
                    return parts.Length > 1 ? System.Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            return null;
        }

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Locations
{
    /// <summary>The stand-in device has its location providers switched on.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        public bool IsProviderEnabled(string provider) => provider == GpsProvider || provider == NetworkProvider || provider == PassiveProvider;
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Camera = "android.permission.CAMERA";
            public const string Flashlight = "android.permission.FLASHLIGHT";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>Framework resource ids (android.R), with the values of the framework the build links against.</summary>
    public sealed class Resource
    {
        public sealed class Color
        {
            public const int White = 17170443;
            public const int Black = 17170444;
            public const int Transparent = 17170445;
        }

        public sealed class Id
        {
            public const int Home = 16908332;
            public const int Content = 16908290;
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        bool MoveToFirst();
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public abstract long Duration { get; }
    }
}
