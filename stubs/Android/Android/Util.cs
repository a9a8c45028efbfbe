// Stand-in for Android.Util of Mono.Android: logcat (written to standard error), display metrics of the stand-in screen, dimension units and sizes.
using System;

namespace Android.Util
{
    public interface IAttributeSet { }

    public sealed class Log
    {
        static int Write(char level, string tag, string msg)
        {
            Console.Error.WriteLine($"{DateTime.Now:MM-dd HH:mm:ss.fff} {level}/{tag}: {msg}");
            // The count is of characters, where Android's Log returns the number of bytes written.
            return msg?.Length ?? 0;
        }

        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }

    /// <summary>The stand-in's screen: 1080 x 1920 pixels at 480 dpi (density 3).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3;
        public float ScaledDensity { get; set; } = 3;
        public int DensityDpi { get; set; } = 480;
        public float Xdpi { get; set; } = 480;
        public float Ydpi { get; set; } = 480;

        public void SetTo(DisplayMetrics o)
        {
            WidthPixels = o.WidthPixels;
            HeightPixels = o.HeightPixels;
            Density = o.Density;
            ScaledDensity = o.ScaledDensity;
            DensityDpi = o.DensityDpi;
            Xdpi = o.Xdpi;
            Ydpi = o.Ydpi;
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * metrics.Xdpi / 72,
            ComplexUnitType.In => value * metrics.Xdpi,
            ComplexUnitType.Mm => value * metrics.Xdpi / 25.4f,
            _ => value,
        };
    }

    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
