// Stand-in for Android.Content.Context and ContextWrapper of Mono.Android: the app's folders, preferences, services and activity starts, all on the stand-in device.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";
        public const string WindowService = "window";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => AndroidHost.Current.PackageName;
        public virtual Resources Resources => AndroidHost.Current.Resources;
        public virtual PackageManager PackageManager => AndroidHost.Current.PackageManager;
        public virtual ContentResolver ContentResolver => AndroidHost.Current.ContentResolver;
        public Looper MainLooper => Looper.MainLooper;

        public virtual Java.IO.File FilesDir => AndroidHost.Current.AppFolder("files");
        public virtual Java.IO.File CacheDir => AndroidHost.Current.AppFolder("cache");
        public virtual Java.IO.File ExternalCacheDir => AndroidHost.Current.ExternalAppFolder("cache");

        public virtual Java.IO.File GetExternalFilesDir(string type) => AndroidHost.Current.ExternalAppFolder(type == null ? "files" : System.IO.Path.Combine("files", type));

        /// <summary>
        /// The mode is ignored; on Android a world-readable or world-writeable mode throws
        /// SecurityException on current versions.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => AndroidHost.Current.SharedPreferences(name);

        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.Current.SystemService(name);

        public virtual Permission CheckSelfPermission(string permission) => AndroidHost.Current.CheckPermission(permission);

        public virtual void StartActivity(Intent intent) => AndroidHost.Current.StartActivity(null, intent, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void SendBroadcast(Intent intent) => AndroidHost.Current.SendBroadcast(intent);

        public string GetString(int resId) => Resources.GetString(resId);
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// The base context is only stored: the inherited members still go straight to the host,
        /// while Android's ContextWrapper forwards every call to its base context.
        /// </summary>
        public ContextWrapper(Context context)
        {
            BaseContext = context;
        }

        public Context BaseContext { get; }
    }

    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        MultiProcess = 4,
        Append = 32768,
    }

    public enum TrimMemory
    {
        RunningModerate = 5,
        RunningLow = 10,
        RunningCritical = 15,
        UiHidden = 20,
        Background = 40,
        Moderate = 60,
        Complete = 80,
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class ClipData : Java.Lang.Object
    {
        readonly System.Collections.Generic.List<Item> items = new System.Collections.Generic.List<Item>();

        public ClipData(string label, string[] mimeTypes, Item item)
        {
            Label = label;
            items.Add(item);
        }

        public string Label { get; }
        public int ItemCount => items.Count;

        public Item GetItemAt(int index) => items[index];

        public void AddItem(Item item) => items.Add(item);

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, new[] { "text/plain" }, new Item(text));

        public static ClipData NewRawUri(string label, Android.Net.Uri uri) => new ClipData(label, new[] { "text/uri-list" }, new Item(uri));

        public class Item : Java.Lang.Object
        {
            public Item(string text) { Text = text; }
            public Item(Android.Net.Uri uri) { Uri = uri; }

            public string Text { get; }
            public Android.Net.Uri Uri { get; }
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }
        public bool HasPrimaryClip => PrimaryClip != null;
    }

    public class ContentResolver : Java.Lang.Object
    {
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(LocalPath(uri));

        public System.IO.Stream OpenOutputStream(Android.Net.Uri uri) => System.IO.File.Create(LocalPath(uri));

        static string LocalPath(Android.Net.Uri uri)
        {
            // Only file: URIs are served, by their path on the host's disk; content: URIs, which
            // Android hands to their content provider, throw FileNotFoundException here.
            if (uri.Scheme != "file")
                throw new System.IO.FileNotFoundException("No content provider: " + uri);
            return uri.Path;
        }
    }
}
