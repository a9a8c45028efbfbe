// Stand-in for Android.Content.Intent of Mono.Android: action, data, type, categories, flags and extras as Android keeps them.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;
        readonly List<string> categories = new List<string>();

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
            // The component names the .NET full type name; on Android it holds the Java class name
            // generated for the type, which differs from the .NET name unless the type sets one.
            Component = new ComponentName(packageContext.PackageName, type.FullName);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ClipData ClipData { get; set; }
        public ComponentName Component { get; set; }
        public ICollection<string> Categories => categories.Count == 0 ? null : categories;
        public Bundle Extras => extras == null ? null : new Bundle(extras);
        public string DataString => Data?.ToString();

        /// <summary>The activity class named by <see cref="Intent(Context, Type)"/>.</summary>
        public Type ComponentType { get; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        /// <summary>
        /// Categories are kept in a list, so adding one twice keeps two entries; Android keeps them
        /// in a set, where a repeat is ignored.
        /// </summary>
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public void SetClipData(ClipData clip) => ClipData = clip;
        public bool HasCategory(string category) => categories.Contains(category);

        Intent Put(string name, object value)
        {
            (extras ??= new Bundle()).Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutExtras(Bundle bundle)
        {
            (extras ??= new Bundle()).PutAll(bundle);
            return this;
        }

        public bool HasExtra(string name) => extras?.ContainsKey(name) ?? false;
        public string GetStringExtra(string name) => extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras?.GetBoolean(name, defaultValue) ?? defaultValue;
        public int GetIntExtra(string name, int defaultValue) => extras?.GetInt(name, defaultValue) ?? defaultValue;
        public long GetLongExtra(string name, long defaultValue) => extras?.GetLong(name, defaultValue) ?? defaultValue;
        public IParcelable GetParcelableExtra(string name) => extras?.GetParcelable(name);

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component?.ClassName} }}";
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        ClearTask = 32768,
        ReorderToFront = 131072,
        ExcludeFromRecents = 8388608,
        ClearTop = 67108864,
        MultipleTask = 134217728,
        NewTask = 268435456,
        SingleTop = 536870912,
        NoHistory = 1073741824,
    }
}
