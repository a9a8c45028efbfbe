// Stand-in for Android.Content.PM of Mono.Android: permission results, the package manager of the stand-in device and the manifest enums.
using System;
using Android.Host;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public long LongVersionCode => VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The stand-in device has a touch screen, Wi-Fi and location, and no camera.</summary>
        static readonly string[] features =
        {
            "android.hardware.touchscreen", "android.hardware.wifi", "android.hardware.location",
            "android.hardware.location.gps", "android.hardware.location.network",
        };

        public bool HasSystemFeature(string name) => Array.IndexOf(features, name) >= 0;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var host = AndroidHost.Current;
            // Only the app's own package is known here; on Android any installed package can be
            // looked up.
            if (packageName != host.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = host.VersionName, VersionCode = host.VersionCode };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Locale = 4,
        Touchscreen = 8,
        Keyboard = 16,
        KeyboardHidden = 32,
        Navigation = 64,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Density = 4096,
        LayoutDirection = 8192,
        FontScale = 1073741824,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        FullSensor = 10,
        FullUser = 13,
        Locked = 14,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }
}
