// Stands in for Xamarin.Forms: TypeConverter, TypeConverterAttribute and the converters XAML uses for attribute text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Delegate | AttributeTargets.Event)]
	public sealed class TypeConverterAttribute : Attribute
	{
		public static readonly TypeConverterAttribute Default = new TypeConverterAttribute();

		public TypeConverterAttribute()
		{
			ConverterTypeName = "";
		}

		public TypeConverterAttribute(string typeName)
		{
			ConverterTypeName = typeName;
		}

		public TypeConverterAttribute(Type type)
		{
			ConverterTypeName = type.AssemblyQualifiedName;
		}

		public string ConverterTypeName { get; }

		public override bool Equals(object obj) => obj is TypeConverterAttribute other && other.ConverterTypeName == ConverterTypeName;

		public override int GetHashCode() => ConverterTypeName.GetHashCode();
	}

	public abstract class TypeConverter
	{
		public virtual bool CanConvertFrom(Type sourceType)
		{
			if (sourceType == null)
				throw new ArgumentNullException(nameof(sourceType));
			return sourceType == typeof(string);
		}

		[Obsolete("ConvertFrom is obsolete as of version 2.2.0. Please use ConvertFromInvariantString (string) instead.")]
		public virtual object ConvertFrom(object o) => null;

		/// <summary>
		/// In Xamarin.Forms this overload passes o on to ConvertFrom(object), so a converter that
		/// overrides only that overload is still reached through ConvertFromInvariantString. This
		/// stub returns null without making that call, so such a converter gives null here.
		/// </summary>
		[Obsolete("ConvertFrom is obsolete as of version 2.2.0. Please use ConvertFromInvariantString (string) instead.")]
		public virtual object ConvertFrom(CultureInfo culture, object o) => null;

		public virtual object ConvertFromInvariantString(string value)
		{
#pragma warning disable 0618
			return ConvertFrom(CultureInfo.InvariantCulture, value);
#pragma warning restore
		}

		public virtual string ConvertToInvariantString(object value) => throw new NotSupportedException();

		internal static double[] ParseNumbers(string value, int min, int max, Type type)
		{
			string[] parts = value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < min || parts.Length > max)
				throw new InvalidOperationException($"Cannot convert \"{value}\" into {type}");
			return parts.Select(p => double.Parse(p, NumberStyles.Number, CultureInfo.InvariantCulture)).ToArray();
		}

		internal static Exception CannotConvert(string value, Type type) => new InvalidOperationException($"Cannot convert \"{value}\" into {type}");
	}

	public class ColorTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				value = value.Trim();
				if (value.StartsWith("#", StringComparison.Ordinal))
					return Color.FromHex(value);
				int open = value.IndexOf('(');
				if (open > 0 && value.EndsWith(")", StringComparison.Ordinal))
				{
					string function = value.Substring(0, open).Trim().ToLowerInvariant();
					string[] args = value.Substring(open + 1, value.Length - open - 2).Split(',');
					double Arg(int i, double scale)
					{
						string a = args[i].Trim();
						if (a.EndsWith("%", StringComparison.Ordinal))
							return double.Parse(a.TrimEnd('%'), NumberStyles.Number, CultureInfo.InvariantCulture) / 100;
						return double.Parse(a, NumberStyles.Number, CultureInfo.InvariantCulture) / scale;
					}
					if ((function == "rgb" && args.Length == 3) || (function == "rgba" && args.Length == 4))
						return new Color(Arg(0, 255), Arg(1, 255), Arg(2, 255), args.Length == 4 ? Arg(3, 1) : 1);
					if ((function == "hsl" && args.Length == 3) || (function == "hsla" && args.Length == 4))
						return Color.FromHsla(Arg(0, 360), Arg(1, 100), Arg(2, 100), args.Length == 4 ? Arg(3, 1) : 1);
				}
				string[] parts = value.Split('.');
				if (parts.Length == 1 || (parts.Length == 2 && parts[0] == "Color"))
				{
					string name = parts[parts.Length - 1];
					if (string.Equals(name, "default", StringComparison.OrdinalIgnoreCase))
						return Color.Default;
					if (string.Equals(name, "accent", StringComparison.OrdinalIgnoreCase))
						return Color.Accent;
					FieldInfo field = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(fi => string.Equals(fi.Name, name, StringComparison.OrdinalIgnoreCase));
					if (field != null)
						return (Color)field.GetValue(null);
				}
			}
			throw CannotConvert(value, typeof(Color));
		}

		public override string ConvertToInvariantString(object value) => value is Color color ? color.ToHex() : throw new NotSupportedException();
	}

	public class ThicknessTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				double[] n = ParseNumbers(value, 1, 4, typeof(Thickness));
				switch (n.Length)
				{
					case 1:
						return new Thickness(n[0]);
					case 2:
						return new Thickness(n[0], n[1]);
					case 4:
						return new Thickness(n[0], n[1], n[2], n[3]);
				}
			}
			throw CannotConvert(value, typeof(Thickness));
		}
	}

	public class CornerRadiusTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				double[] n = ParseNumbers(value, 1, 4, typeof(CornerRadius));
				if (n.Length == 1)
					return new CornerRadius(n[0]);
				if (n.Length == 4)
					return new CornerRadius(n[0], n[1], n[2], n[3]);
			}
			throw CannotConvert(value, typeof(CornerRadius));
		}
	}

	public class PointTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				double[] n = ParseNumbers(value, 2, 2, typeof(Point));
				return new Point(n[0], n[1]);
			}
			throw CannotConvert(value, typeof(Point));
		}
	}

	public class SizeTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				double[] n = ParseNumbers(value, 2, 2, typeof(Size));
				return new Size(n[0], n[1]);
			}
			throw CannotConvert(value, typeof(Size));
		}
	}

	public class RectangleTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				double[] n = ParseNumbers(value, 4, 4, typeof(Rectangle));
				return new Rectangle(n[0], n[1], n[2], n[3]);
			}
			throw CannotConvert(value, typeof(Rectangle));
		}
	}

	public sealed class BoundsTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				string[] xywh = value.Split(',');
				if (xywh.Length == 2 || xywh.Length == 4)
				{
					double Part(int i)
					{
						string p = xywh[i].Trim();
						return p.Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize : double.Parse(p, NumberStyles.Number, CultureInfo.InvariantCulture);
					}
					return xywh.Length == 2
						? new Rectangle(Part(0), Part(1), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize)
						: new Rectangle(Part(0), Part(1), Part(2), Part(3));
				}
			}
			throw CannotConvert(value, typeof(Rectangle));
		}
	}

	public sealed class LayoutOptionsConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				string[] parts = value.Trim().Split('.');
				if (parts.Length == 1 || (parts.Length == 2 && parts[0] == "LayoutOptions"))
				{
					FieldInfo field = typeof(LayoutOptions).GetField(parts[parts.Length - 1], BindingFlags.Public | BindingFlags.Static);
					if (field != null)
						return (LayoutOptions)field.GetValue(null);
				}
			}
			throw CannotConvert(value, typeof(LayoutOptions));
		}
	}

	public class GridLengthTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value == null)
				return null;
			value = value.Trim();
			if (string.Compare(value, "auto", StringComparison.OrdinalIgnoreCase) == 0)
				return GridLength.Auto;
			if (string.Compare(value, "*", StringComparison.OrdinalIgnoreCase) == 0)
				return new GridLength(1, GridUnitType.Star);
			double length;
			if (value.EndsWith("*", StringComparison.Ordinal) && double.TryParse(value.Substring(0, value.Length - 1), NumberStyles.Number, CultureInfo.InvariantCulture, out length))
				return new GridLength(length, GridUnitType.Star);
			if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out length))
				return new GridLength(length);
			throw CannotConvert(value, typeof(GridLength));
		}
	}

	public class RowDefinitionCollectionTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			var converter = new GridLengthTypeConverter();
			var definitions = new RowDefinitionCollection();
			foreach (string length in (value ?? throw CannotConvert(value, typeof(RowDefinitionCollection))).Split(','))
				definitions.Add(new RowDefinition { Height = (GridLength)converter.ConvertFromInvariantString(length) });
			return definitions;
		}
	}

	public class ColumnDefinitionCollectionTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			var converter = new GridLengthTypeConverter();
			var definitions = new ColumnDefinitionCollection();
			foreach (string length in (value ?? throw CannotConvert(value, typeof(ColumnDefinitionCollection))).Split(','))
				definitions.Add(new ColumnDefinition { Width = (GridLength)converter.ConvertFromInvariantString(length) });
			return definitions;
		}
	}

	public class FontSizeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				value = value.Trim();
				if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out double size))
					return size;
				if (value.StartsWith("NamedSize.", StringComparison.Ordinal))
					value = value.Substring("NamedSize.".Length);
				if (Enum.TryParse(value, true, out NamedSize namedSize))
					return Device.GetNamedSize(namedSize, typeof(Label), false);
			}
			throw CannotConvert(value, typeof(double));
		}
	}

	public sealed class ImageSourceConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
				return Uri.TryCreate(value, UriKind.Absolute, out Uri uri) && uri.Scheme != "file" ? ImageSource.FromUri(uri) : ImageSource.FromFile(value);
			throw CannotConvert(value, typeof(ImageSource));
		}
	}

	public sealed class FileImageSourceConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
				return (FileImageSource)ImageSource.FromFile(value);
			throw CannotConvert(value, typeof(FileImageSource));
		}
	}

	public class KeyboardTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
			{
				string[] parts = value.Split('.');
				if (parts.Length == 1 || (parts.Length == 2 && parts[0] == "Keyboard"))
				{
					PropertyInfo property = typeof(Keyboard).GetProperty(parts[parts.Length - 1], BindingFlags.Public | BindingFlags.Static);
					if (property != null)
						return (Keyboard)property.GetValue(null);
				}
			}
			throw CannotConvert(value, typeof(Keyboard));
		}
	}

	public class ListStringTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value) =>
			value?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToList();
	}

	public class UriTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value) => string.IsNullOrWhiteSpace(value) ? null : new Uri(value, UriKind.RelativeOrAbsolute);
	}

	public class WebViewSourceTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value != null)
				return new UrlWebViewSource { Url = value };
			throw CannotConvert(value, typeof(UrlWebViewSource));
		}
	}
}
