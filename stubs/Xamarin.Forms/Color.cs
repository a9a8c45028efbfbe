// Stands in for Xamarin.Forms: the Color structure (RGB and HSL, hex forms, the named colours).
using System;
using System.Diagnostics;
using System.Globalization;

namespace Xamarin.Forms
{
	[DebuggerDisplay("R={R}, G={G}, B={B}, A={A}, Hue={Hue}, Saturation={Saturation}, Luminosity={Luminosity}")]
	[TypeConverter(typeof(ColorTypeConverter))]
	public struct Color
	{
		enum Mode
		{
			Default,
			Rgb,
			Hsl
		}

		readonly Mode _mode;
		readonly float _a, _r, _g, _b, _hue, _saturation, _luminosity;

		public static Color Default => new Color(-1d, -1d, -1d, -1d, Mode.Default);

		public static Color Accent { get; internal set; } = FromRgb(0x33, 0xB5, 0xE5);

		public bool IsDefault => _mode == Mode.Default;

		public double A => _a;

		public double R => _r;

		public double G => _g;

		public double B => _b;

		public double Hue => _hue;

		public double Saturation => _saturation;

		public double Luminosity => _luminosity;

		Color(double w, double x, double y, double z, Mode mode)
		{
			_mode = mode;
			switch (mode)
			{
				case Mode.Hsl:
					_hue = Clamp(w);
					_saturation = Clamp(x);
					_luminosity = Clamp(y);
					_a = Clamp(z);
					ConvertToRgb(_hue, _saturation, _luminosity, out _r, out _g, out _b);
					break;
				case Mode.Rgb:
					_r = Clamp(w);
					_g = Clamp(x);
					_b = Clamp(y);
					_a = Clamp(z);
					ConvertToHsl(_r, _g, _b, out _hue, out _saturation, out _luminosity);
					break;
				default:
					_r = _g = _b = _a = -1;
					_hue = _saturation = _luminosity = -1;
					break;
			}
		}

		public Color(double r, double g, double b, double a) : this(r, g, b, a, Mode.Rgb)
		{
		}

		public Color(double r, double g, double b) : this(r, g, b, 1)
		{
		}

		public Color(double value) : this(value, value, value, 1)
		{
		}

		public Color(double value, double alpha) : this(value, value, value, alpha)
		{
		}

		static float Clamp(double value) => (float)Math.Min(1, Math.Max(0, value));

		public Color MultiplyAlpha(double alpha) => _mode == Mode.Hsl
			? FromHsla(Hue, Saturation, Luminosity, A * alpha)
			: new Color(R, G, B, A * alpha);

		/// <summary>
		/// On Color.Default, this method and WithHue, WithSaturation and WithLuminosity below
		/// return the colour unchanged; Xamarin.Forms throws InvalidOperationException for Default
		/// in these four methods.
		/// </summary>
		public Color AddLuminosity(double delta) => IsDefault ? this : new Color(Hue, Saturation, Luminosity + delta, A, Mode.Hsl);

		public Color WithHue(double hue) => IsDefault ? this : new Color(hue, Saturation, Luminosity, A, Mode.Hsl);

		public Color WithSaturation(double saturation) => IsDefault ? this : new Color(Hue, saturation, Luminosity, A, Mode.Hsl);

		public Color WithLuminosity(double luminosity) => IsDefault ? this : new Color(Hue, Saturation, luminosity, A, Mode.Hsl);

		public string ToHex()
		{
			int a = (int)Math.Round(A * 255), r = (int)Math.Round(R * 255), g = (int)Math.Round(G * 255), b = (int)Math.Round(B * 255);
			return $"#{a:X2}{r:X2}{g:X2}{b:X2}";
		}

		static void ConvertToRgb(float hue, float saturation, float luminosity, out float r, out float g, out float b)
		{
			if (luminosity == 0)
			{
				r = g = b = 0;
				return;
			}
			if (saturation == 0)
			{
				r = g = b = luminosity;
				return;
			}
			float temp2 = luminosity <= 0.5f ? luminosity * (1.0f + saturation) : luminosity + saturation - luminosity * saturation;
			float temp1 = 2.0f * luminosity - temp2;
			var t3 = new[] { hue + 1.0f / 3.0f, hue, hue - 1.0f / 3.0f };
			var clr = new float[] { 0, 0, 0 };
			for (var i = 0; i < 3; i++)
			{
				if (t3[i] < 0)
					t3[i] += 1.0f;
				if (t3[i] > 1)
					t3[i] -= 1.0f;
				if (6.0 * t3[i] < 1.0)
					clr[i] = temp1 + (temp2 - temp1) * t3[i] * 6.0f;
				else if (2.0 * t3[i] < 1.0)
					clr[i] = temp2;
				else if (3.0 * t3[i] < 2.0)
					clr[i] = temp1 + (temp2 - temp1) * (2.0f / 3.0f - t3[i]) * 6.0f;
				else
					clr[i] = temp1;
			}
			r = clr[0];
			g = clr[1];
			b = clr[2];
		}

		static void ConvertToHsl(float r, float g, float b, out float h, out float s, out float l)
		{
			float v = Math.Max(r, Math.Max(g, b));
			float m = Math.Min(r, Math.Min(g, b));
			l = (m + v) / 2.0f;
			if (l <= 0.0)
			{
				h = s = l = 0;
				return;
			}
			float vm = v - m;
			s = vm;
			if (s > 0.0)
			{
				s /= l <= 0.5f ? v + m : 2.0f - v - m;
			}
			else
			{
				h = 0;
				s = 0;
				return;
			}
			float r2 = (v - r) / vm;
			float g2 = (v - g) / vm;
			float b2 = (v - b) / vm;
			if (r == v)
				h = g == m ? 5.0f + b2 : 1.0f - g2;
			else if (g == v)
				h = b == m ? 1.0f + r2 : 3.0f - b2;
			else
				h = r == m ? 3.0f + g2 : 5.0f - r2;
			h /= 6.0f;
		}

		public static bool operator ==(Color color1, Color color2) => EqualsInner(color1, color2);

		public static bool operator !=(Color color1, Color color2) => !EqualsInner(color1, color2);

		/// <summary>
		/// HashCode.Combine mixes in a random seed for each process, so this hash changes from one
		/// run to the next; Xamarin.Forms combines the four channel hashes arithmetically, which
		/// gives the same value on every run.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(_r, _g, _b, _a);

		public override bool Equals(object obj) => obj is Color other && EqualsInner(this, other);

		static bool EqualsInner(Color color1, Color color2)
		{
			if (color1._mode == Mode.Default && color2._mode == Mode.Default)
				return true;
			if (color1._mode == Mode.Default || color2._mode == Mode.Default)
				return false;
			if (color1._mode == Mode.Hsl && color2._mode == Mode.Hsl)
				return color1._hue == color2._hue && color1._saturation == color2._saturation && color1._luminosity == color2._luminosity && color1._a == color2._a;
			return color1._r == color2._r && color1._g == color2._g && color1._b == color2._b && color1._a == color2._a;
		}

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}, Hue={4}, Saturation={5}, Luminosity={6}]", A, R, G, B, Hue, Saturation, Luminosity);

		static uint ToHex(char c)
		{
			ushort x = c;
			if (x >= '0' && x <= '9')
				return (uint)(x - '0');
			x |= 0x20;
			if (x >= 'a' && x <= 'f')
				return (uint)(x - 'a' + 10);
			return 0;
		}

		static uint ToHexD(char c)
		{
			uint j = ToHex(c);
			return (j << 4) | j;
		}

		public static Color FromHex(string hex)
		{
			if (hex == null || hex.Length < 3)
				return Default;
			int idx = hex[0] == '#' ? 1 : 0;
			switch (hex.Length - idx)
			{
				case 3:
					return FromRgb((int)ToHexD(hex[idx]), (int)ToHexD(hex[idx + 1]), (int)ToHexD(hex[idx + 2]));
				case 4:
					return FromRgba((int)ToHexD(hex[idx + 1]), (int)ToHexD(hex[idx + 2]), (int)ToHexD(hex[idx + 3]), (int)ToHexD(hex[idx]));
				case 6:
					return FromRgb((int)(ToHex(hex[idx]) << 4 | ToHex(hex[idx + 1])), (int)(ToHex(hex[idx + 2]) << 4 | ToHex(hex[idx + 3])), (int)(ToHex(hex[idx + 4]) << 4 | ToHex(hex[idx + 5])));
				case 8:
					return FromRgba((int)(ToHex(hex[idx + 2]) << 4 | ToHex(hex[idx + 3])), (int)(ToHex(hex[idx + 4]) << 4 | ToHex(hex[idx + 5])),
						(int)(ToHex(hex[idx + 6]) << 4 | ToHex(hex[idx + 7])), (int)(ToHex(hex[idx]) << 4 | ToHex(hex[idx + 1])));
				default:
					return Default;
			}
		}

		public static Color FromUint(uint argb) => FromRgba((byte)((argb & 0x00ff0000) >> 0x10), (byte)((argb & 0x0000ff00) >> 0x8), (byte)(argb & 0x000000ff), (byte)((argb & 0xff000000) >> 0x18));

		public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

		public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

		public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

		public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1d);

		public static Color FromHsla(double h, double s, double l, double a = 1d) => new Color(h, s, l, a, Mode.Hsl);

		#region Color Definitions

		public static readonly Color AliceBlue = FromUint(0xFFF0F8FF);
		public static readonly Color AntiqueWhite = FromUint(0xFFFAEBD7);
		public static readonly Color Aqua = FromUint(0xFF00FFFF);
		public static readonly Color Aquamarine = FromUint(0xFF7FFFD4);
		public static readonly Color Azure = FromUint(0xFFF0FFFF);
		public static readonly Color Beige = FromUint(0xFFF5F5DC);
		public static readonly Color Bisque = FromUint(0xFFFFE4C4);
		public static readonly Color Black = FromUint(0xFF000000);
		public static readonly Color BlanchedAlmond = FromUint(0xFFFFEBCD);
		public static readonly Color Blue = FromUint(0xFF0000FF);
		public static readonly Color BlueViolet = FromUint(0xFF8A2BE2);
		public static readonly Color Brown = FromUint(0xFFA52A2A);
		public static readonly Color BurlyWood = FromUint(0xFFDEB887);
		public static readonly Color CadetBlue = FromUint(0xFF5F9EA0);
		public static readonly Color Chartreuse = FromUint(0xFF7FFF00);
		public static readonly Color Chocolate = FromUint(0xFFD2691E);
		public static readonly Color Coral = FromUint(0xFFFF7F50);
		public static readonly Color CornflowerBlue = FromUint(0xFF6495ED);
		public static readonly Color Cornsilk = FromUint(0xFFFFF8DC);
		public static readonly Color Crimson = FromUint(0xFFDC143C);
		public static readonly Color Cyan = FromUint(0xFF00FFFF);
		public static readonly Color DarkBlue = FromUint(0xFF00008B);
		public static readonly Color DarkCyan = FromUint(0xFF008B8B);
		public static readonly Color DarkGoldenrod = FromUint(0xFFB8860B);
		public static readonly Color DarkGray = FromUint(0xFFA9A9A9);
		public static readonly Color DarkGreen = FromUint(0xFF006400);
		public static readonly Color DarkKhaki = FromUint(0xFFBDB76B);
		public static readonly Color DarkMagenta = FromUint(0xFF8B008B);
		public static readonly Color DarkOliveGreen = FromUint(0xFF556B2F);
		public static readonly Color DarkOrange = FromUint(0xFFFF8C00);
		public static readonly Color DarkOrchid = FromUint(0xFF9932CC);
		public static readonly Color DarkRed = FromUint(0xFF8B0000);
		public static readonly Color DarkSalmon = FromUint(0xFFE9967A);
		public static readonly Color DarkSeaGreen = FromUint(0xFF8FBC8F);
		public static readonly Color DarkSlateBlue = FromUint(0xFF483D8B);
		public static readonly Color DarkSlateGray = FromUint(0xFF2F4F4F);
		public static readonly Color DarkTurquoise = FromUint(0xFF00CED1);
		public static readonly Color DarkViolet = FromUint(0xFF9400D3);
		public static readonly Color DeepPink = FromUint(0xFFFF1493);
		public static readonly Color DeepSkyBlue = FromUint(0xFF00BFFF);
		public static readonly Color DimGray = FromUint(0xFF696969);
		public static readonly Color DodgerBlue = FromUint(0xFF1E90FF);
		public static readonly Color Firebrick = FromUint(0xFFB22222);
		public static readonly Color FloralWhite = FromUint(0xFFFFFAF0);
		public static readonly Color ForestGreen = FromUint(0xFF228B22);
		public static readonly Color Fuchsia = FromUint(0xFFFF00FF);
		public static readonly Color Gainsboro = FromUint(0xFFDCDCDC);
		public static readonly Color GhostWhite = FromUint(0xFFF8F8FF);
		public static readonly Color Gold = FromUint(0xFFFFD700);
		public static readonly Color Goldenrod = FromUint(0xFFDAA520);
		public static readonly Color Gray = FromUint(0xFF808080);
		public static readonly Color Green = FromUint(0xFF008000);
		public static readonly Color GreenYellow = FromUint(0xFFADFF2F);
		public static readonly Color Honeydew = FromUint(0xFFF0FFF0);
		public static readonly Color HotPink = FromUint(0xFFFF69B4);
		public static readonly Color IndianRed = FromUint(0xFFCD5C5C);
		public static readonly Color Indigo = FromUint(0xFF4B0082);
		public static readonly Color Ivory = FromUint(0xFFFFFFF0);
		public static readonly Color Khaki = FromUint(0xFFF0E68C);
		public static readonly Color Lavender = FromUint(0xFFE6E6FA);
		public static readonly Color LavenderBlush = FromUint(0xFFFFF0F5);
		public static readonly Color LawnGreen = FromUint(0xFF7CFC00);
		public static readonly Color LemonChiffon = FromUint(0xFFFFFACD);
		public static readonly Color LightBlue = FromUint(0xFFADD8E6);
		public static readonly Color LightCoral = FromUint(0xFFF08080);
		public static readonly Color LightCyan = FromUint(0xFFE0FFFF);
		public static readonly Color LightGoldenrodYellow = FromUint(0xFFFAFAD2);
		public static readonly Color LightGray = FromUint(0xFFD3D3D3);
		public static readonly Color LightGreen = FromUint(0xFF90EE90);
		public static readonly Color LightPink = FromUint(0xFFFFB6C1);
		public static readonly Color LightSalmon = FromUint(0xFFFFA07A);
		public static readonly Color LightSeaGreen = FromUint(0xFF20B2AA);
		public static readonly Color LightSkyBlue = FromUint(0xFF87CEFA);
		public static readonly Color LightSlateGray = FromUint(0xFF778899);
		public static readonly Color LightSteelBlue = FromUint(0xFFB0C4DE);
		public static readonly Color LightYellow = FromUint(0xFFFFFFE0);
		public static readonly Color Lime = FromUint(0xFF00FF00);
		public static readonly Color LimeGreen = FromUint(0xFF32CD32);
		public static readonly Color Linen = FromUint(0xFFFAF0E6);
		public static readonly Color Magenta = FromUint(0xFFFF00FF);
		public static readonly Color Maroon = FromUint(0xFF800000);
		public static readonly Color MediumAquamarine = FromUint(0xFF66CDAA);
		public static readonly Color MediumBlue = FromUint(0xFF0000CD);
		public static readonly Color MediumOrchid = FromUint(0xFFBA55D3);
		public static readonly Color MediumPurple = FromUint(0xFF9370DB);
		public static readonly Color MediumSeaGreen = FromUint(0xFF3CB371);
		public static readonly Color MediumSlateBlue = FromUint(0xFF7B68EE);
		public static readonly Color MediumSpringGreen = FromUint(0xFF00FA9A);
		public static readonly Color MediumTurquoise = FromUint(0xFF48D1CC);
		public static readonly Color MediumVioletRed = FromUint(0xFFC71585);
		public static readonly Color MidnightBlue = FromUint(0xFF191970);
		public static readonly Color MintCream = FromUint(0xFFF5FFFA);
		public static readonly Color MistyRose = FromUint(0xFFFFE4E1);
		public static readonly Color Moccasin = FromUint(0xFFFFE4B5);
		public static readonly Color NavajoWhite = FromUint(0xFFFFDEAD);
		public static readonly Color Navy = FromUint(0xFF000080);
		public static readonly Color OldLace = FromUint(0xFFFDF5E6);
		public static readonly Color Olive = FromUint(0xFF808000);
		public static readonly Color OliveDrab = FromUint(0xFF6B8E23);
		public static readonly Color Orange = FromUint(0xFFFFA500);
		public static readonly Color OrangeRed = FromUint(0xFFFF4500);
		public static readonly Color Orchid = FromUint(0xFFDA70D6);
		public static readonly Color PaleGoldenrod = FromUint(0xFFEEE8AA);
		public static readonly Color PaleGreen = FromUint(0xFF98FB98);
		public static readonly Color PaleTurquoise = FromUint(0xFFAFEEEE);
		public static readonly Color PaleVioletRed = FromUint(0xFFDB7093);
		public static readonly Color PapayaWhip = FromUint(0xFFFFEFD5);
		public static readonly Color PeachPuff = FromUint(0xFFFFDAB9);
		public static readonly Color Peru = FromUint(0xFFCD853F);
		public static readonly Color Pink = FromUint(0xFFFFC0CB);
		public static readonly Color Plum = FromUint(0xFFDDA0DD);
		public static readonly Color PowderBlue = FromUint(0xFFB0E0E6);
		public static readonly Color Purple = FromUint(0xFF800080);
		public static readonly Color Red = FromUint(0xFFFF0000);
		public static readonly Color RosyBrown = FromUint(0xFFBC8F8F);
		public static readonly Color RoyalBlue = FromUint(0xFF4169E1);
		public static readonly Color SaddleBrown = FromUint(0xFF8B4513);
		public static readonly Color Salmon = FromUint(0xFFFA8072);
		public static readonly Color SandyBrown = FromUint(0xFFF4A460);
		public static readonly Color SeaGreen = FromUint(0xFF2E8B57);
		public static readonly Color SeaShell = FromUint(0xFFFFF5EE);
		public static readonly Color Sienna = FromUint(0xFFA0522D);
		public static readonly Color Silver = FromUint(0xFFC0C0C0);
		public static readonly Color SkyBlue = FromUint(0xFF87CEEB);
		public static readonly Color SlateBlue = FromUint(0xFF6A5ACD);
		public static readonly Color SlateGray = FromUint(0xFF708090);
		public static readonly Color Snow = FromUint(0xFFFFFAFA);
		public static readonly Color SpringGreen = FromUint(0xFF00FF7F);
		public static readonly Color SteelBlue = FromUint(0xFF4682B4);
		public static readonly Color Tan = FromUint(0xFFD2B48C);
		public static readonly Color Teal = FromUint(0xFF008080);
		public static readonly Color Thistle = FromUint(0xFFD8BFD8);
		public static readonly Color Tomato = FromUint(0xFFFF6347);
		public static readonly Color Turquoise = FromUint(0xFF40E0D0);
		public static readonly Color Violet = FromUint(0xFFEE82EE);
		public static readonly Color Wheat = FromUint(0xFFF5DEB3);
		public static readonly Color White = FromUint(0xFFFFFFFF);
		public static readonly Color WhiteSmoke = FromUint(0xFFF5F5F5);
		public static readonly Color Yellow = FromUint(0xFFFFFF00);
		public static readonly Color YellowGreen = FromUint(0xFF9ACD32);
		public static readonly Color Transparent = FromRgba(255, 255, 255, 0);

		#endregion
	}
}
