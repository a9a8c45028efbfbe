// Stand-in for Android.Graphics.Color of Mono.Android: an ARGB value.
namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a)
        {
            argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255);
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => argb;

        public static implicit operator int(Color color) => color.argb;

        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;
        public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";

        public static int Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static int Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static int GetAlphaComponent(int color) => (color >> 24) & 255;
        public static int GetRedComponent(int color) => (color >> 16) & 255;
        public static int GetGreenComponent(int color) => (color >> 8) & 255;
        public static int GetBlueComponent(int color) => color & 255;

        /// <summary>
        /// Only hex digits are read here, with or without the leading '#'. Bad input throws
        /// FormatException. Android also accepts colour names such as "red", and throws
        /// IllegalArgumentException on unknown input.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            var value = uint.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            return new Color((int)(hex.Length == 6 ? value | 0xff000000 : value));
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Red => new Color(unchecked((int)0xffff0000));
        public static Color Green => new Color(unchecked((int)0xff008000));
        public static Color Blue => new Color(unchecked((int)0xff0000ff));
        public static Color Yellow => new Color(unchecked((int)0xffffff00));
        public static Color Gray => new Color(unchecked((int)0xff808080));
        public static Color DarkGray => new Color(unchecked((int)0xffa9a9a9));
        public static Color LightGray => new Color(unchecked((int)0xffd3d3d3));
    }
}
