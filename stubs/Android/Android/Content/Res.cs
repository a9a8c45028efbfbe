// Stand-in for Android.Content.Res of Mono.Android: the app's resources, read from the resource files the resource build step embeds in the app assembly.
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Util;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        readonly AppResources table;

        internal Resources(AppResources table, DisplayMetrics metrics)
        {
            this.table = table;
            DisplayMetrics = metrics;
        }

        internal AppResources Table => table;
        public DisplayMetrics DisplayMetrics { get; }
        public Configuration Configuration { get; } = new Configuration();

        public float GetDimension(int id) => table.Dimension(Value(id, "dimen"), DisplayMetrics);
        /// <summary>
        /// Rounds by adding 0.5 and truncating, so 0.3 gives 0 and -1.6 gives -1; Android rounds
        /// negatives away from zero, giving -2, and turns a nonzero dimension that rounds to 0 into
        /// 1 or -1.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)(GetDimension(id) + 0.5f);
        public int GetDimensionPixelOffset(int id) => (int)GetDimension(id);
        public Color GetColor(int id) => new Color(AppResources.Color(Value(id, "color"), table));
        public string GetString(int id) => Value(id, "string");
        public string GetString(int id, params object[] formatArgs) => string.Format(GetString(id), formatArgs);
        public bool GetBoolean(int id) => bool.Parse(Value(id, "bool"));
        public int GetInteger(int id) => int.Parse(Value(id, "integer"));
        public Drawable GetDrawable(int id) => table.Drawable(id, this);

        /// <summary>Framework ("android:") names are not in the stand-in and answer 0, as an unknown name does.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (name.StartsWith("android:", StringComparison.Ordinal) || defPackage == "android")
                return 0;
            var slash = name.IndexOf('/');
            return slash < 0 ? table.Id(defType, name) : table.Id(name.Substring(0, slash).Split(':')[^1], name.Substring(slash + 1));
        }

        public string GetResourceEntryName(int id) => table.Name(id).name;

        string Value(int id, string type) => table.Value(id, type) ?? throw new NotFoundException($"Resource ID #0x{id:x} ({type})");

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
