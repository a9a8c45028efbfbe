// Stands in for Xamarin.Forms: the value types (Thickness, Point, Size, Rectangle, CornerRadius, LayoutOptions, GridLength, Font, SizeRequest) and enumerations.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Xamarin.Forms
{
	[DebuggerDisplay("Left={Left}, Top={Top}, Right={Right}, Bottom={Bottom}")]
	[TypeConverter(typeof(ThicknessTypeConverter))]
	public struct Thickness
	{
		public double Left { get; set; }

		public double Top { get; set; }

		public double Right { get; set; }

		public double Bottom { get; set; }

		public double HorizontalThickness => Left + Right;

		public double VerticalThickness => Top + Bottom;

		internal bool IsDefault => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;

		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
		{
		}

		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
		{
		}

		public Thickness(double left, double top, double right, double bottom) : this()
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public static implicit operator Thickness(Size size) => new Thickness(size.Width, size.Height, size.Width, size.Height);

		public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

		public override bool Equals(object obj) => obj is Thickness t && Left == t.Left && Top == t.Top && Right == t.Right && Bottom == t.Bottom;

		public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);

		public static bool operator ==(Thickness left, Thickness right) => left.Equals(right);

		public static bool operator !=(Thickness left, Thickness right) => !left.Equals(right);

		public void Deconstruct(out double left, out double top, out double right, out double bottom)
		{
			left = Left;
			top = Top;
			right = Right;
			bottom = Bottom;
		}
	}

	[DebuggerDisplay("X={X}, Y={Y}")]
	[TypeConverter(typeof(PointTypeConverter))]
	public struct Point
	{
		public double X { get; set; }

		public double Y { get; set; }

		public static Point Zero = new Point();

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X.ToString(CultureInfo.InvariantCulture), Y.ToString(CultureInfo.InvariantCulture));

		public Point(double x, double y) : this()
		{
			X = x;
			Y = y;
		}

		public Point(Size sz) : this(sz.Width, sz.Height)
		{
		}

		public override bool Equals(object o) => o is Point p && this == p;

		public override int GetHashCode() => HashCode.Combine(X, Y);

		public Point Offset(double dx, double dy) => new Point(X + dx, Y + dy);

		public Point Round() => new Point(Math.Round(X), Math.Round(Y));

		public bool IsEmpty => X == 0 && Y == 0;

		public static explicit operator Size(Point pt) => new Size(pt.X, pt.Y);

		public static Point operator +(Point pt, Size sz) => new Point(pt.X + sz.Width, pt.Y + sz.Height);

		public static Point operator -(Point pt, Size sz) => new Point(pt.X - sz.Width, pt.Y - sz.Height);

		public static bool operator ==(Point ptA, Point ptB) => ptA.X == ptB.X && ptA.Y == ptB.Y;

		public static bool operator !=(Point ptA, Point ptB) => !(ptA == ptB);

		public double Distance(Point other) => Math.Sqrt(Math.Pow(X - other.X, 2) + Math.Pow(Y - other.Y, 2));

		public void Deconstruct(out double x, out double y)
		{
			x = X;
			y = Y;
		}
	}

	[DebuggerDisplay("Width={Width}, Height={Height}")]
	[TypeConverter(typeof(SizeTypeConverter))]
	public struct Size
	{
		double _width;
		double _height;

		public static readonly Size Zero;

		public Size(double width, double height)
		{
			if (double.IsNaN(width))
				throw new ArgumentException("NaN is not a valid value for width");
			if (double.IsNaN(height))
				throw new ArgumentException("NaN is not a valid value for height");
			_width = width;
			_height = height;
		}

		public bool IsZero => _width == 0 && _height == 0;

		public double Width
		{
			get => _width;
			set
			{
				if (double.IsNaN(value))
					throw new ArgumentException("NaN is not a valid value for Width");
				_width = value;
			}
		}

		public double Height
		{
			get => _height;
			set
			{
				if (double.IsNaN(value))
					throw new ArgumentException("NaN is not a valid value for Height");
				_height = value;
			}
		}

		public static Size operator +(Size s1, Size s2) => new Size(s1._width + s2._width, s1._height + s2._height);

		public static Size operator -(Size s1, Size s2) => new Size(s1._width - s2._width, s1._height - s2._height);

		public static Size operator *(Size s1, double value) => new Size(s1._width * value, s1._height * value);

		public static bool operator ==(Size s1, Size s2) => s1._width == s2._width && s1._height == s2._height;

		public static bool operator !=(Size s1, Size s2) => s1._width != s2._width || s1._height != s2._height;

		public static explicit operator Point(Size size) => new Point(size.Width, size.Height);

		public bool Equals(Size other) => _width.Equals(other._width) && _height.Equals(other._height);

		public override bool Equals(object obj) => obj is Size size && Equals(size);

		public override int GetHashCode() => HashCode.Combine(_width, _height);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0} Height={1}}}", _width.ToString(CultureInfo.InvariantCulture), _height.ToString(CultureInfo.InvariantCulture));

		public void Deconstruct(out double width, out double height)
		{
			width = Width;
			height = Height;
		}
	}

	[DebuggerDisplay("Request={Request.Width}x{Request.Height}, Minimum={Minimum.Width}x{Minimum.Height}")]
	public struct SizeRequest
	{
		public Size Request { get; set; }

		public Size Minimum { get; set; }

		public SizeRequest(Size request, Size minimum)
		{
			Request = request;
			Minimum = minimum;
		}

		public SizeRequest(Size request)
		{
			Request = request;
			Minimum = request;
		}

		public override string ToString() => string.Format("{{Request={0} Minimum={1}}}", Request, Minimum);
	}

	[DebuggerDisplay("X={X}, Y={Y}, Width={Width}, Height={Height}")]
	[TypeConverter(typeof(RectangleTypeConverter))]
	public struct Rectangle
	{
		public double X { get; set; }

		public double Y { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }

		public static Rectangle Zero = new Rectangle();

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);

		public Rectangle(double x, double y, double width, double height) : this()
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public Rectangle(Point loc, Size sz) : this(loc.X, loc.Y, sz.Width, sz.Height)
		{
		}

		public static Rectangle FromLTRB(double left, double top, double right, double bottom) => new Rectangle(left, top, right - left, bottom - top);

		public bool Equals(Rectangle other) => X.Equals(other.X) && Y.Equals(other.Y) && Width.Equals(other.Width) && Height.Equals(other.Height);

		public override bool Equals(object obj) => obj is Rectangle rect && Equals(rect);

		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

		public static bool operator ==(Rectangle r1, Rectangle r2) => r1.Location == r2.Location && r1.Size == r2.Size;

		public static bool operator !=(Rectangle r1, Rectangle r2) => !(r1 == r2);

		public Rectangle Inflate(Size sz) => Inflate(sz.Width, sz.Height);

		public Rectangle Inflate(double width, double height)
		{
			Rectangle r = this;
			r.X -= width;
			r.Y -= height;
			r.Width += width * 2;
			r.Height += height * 2;
			return r;
		}

		public Rectangle Offset(double dx, double dy)
		{
			Rectangle r = this;
			r.X += dx;
			r.Y += dy;
			return r;
		}

		public Rectangle Offset(Point dr) => Offset(dr.X, dr.Y);

		public Rectangle Round() => new Rectangle(Math.Round(X), Math.Round(Y), Math.Round(Width), Math.Round(Height));

		public bool IsEmpty => Width <= 0 || Height <= 0;

		public Rectangle Intersect(Rectangle r) => Intersect(this, r);

		public static Rectangle Intersect(Rectangle r1, Rectangle r2)
		{
			double x = Math.Max(r1.X, r2.X);
			double y = Math.Max(r1.Y, r2.Y);
			double width = Math.Min(r1.Right, r2.Right) - x;
			double height = Math.Min(r1.Bottom, r2.Bottom) - y;
			if (width < 0 || height < 0)
				return Zero;
			return new Rectangle(x, y, width, height);
		}

		public bool IntersectsWith(Rectangle r) => !(r.X > Right || r.Right < X || r.Y > Bottom || r.Bottom < Y);

		public Rectangle Union(Rectangle r) => Union(this, r);

		public static Rectangle Union(Rectangle r1, Rectangle r2) => FromLTRB(Math.Min(r1.Left, r2.Left), Math.Min(r1.Top, r2.Top), Math.Max(r1.Right, r2.Right), Math.Max(r1.Bottom, r2.Bottom));

		public bool Contains(Rectangle rect) => X <= rect.X && Right >= rect.Right && Y <= rect.Y && Bottom >= rect.Bottom;

		public bool Contains(Point pt) => Contains(pt.X, pt.Y);

		public bool Contains(double x, double y) => x >= Left && x < Right && y >= Top && y < Bottom;

		public double Top
		{
			get => Y;
			set => Y = value;
		}

		public double Bottom
		{
			get => Y + Height;
			set => Height = value - Y;
		}

		public double Right
		{
			get => X + Width;
			set => Width = value - X;
		}

		public double Left
		{
			get => X;
			set => X = value;
		}

		public Point Location
		{
			get => new Point(X, Y);
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}

		public Size Size
		{
			get => new Size(Width, Height);
			set
			{
				Width = value.Width;
				Height = value.Height;
			}
		}

		public Point Center => new Point(X + Width / 2, Y + Height / 2);

		public void Deconstruct(out double x, out double y, out double width, out double height)
		{
			x = X;
			y = Y;
			width = Width;
			height = Height;
		}
	}

	[DebuggerDisplay("TopLeft={TopLeft}, TopRight={TopRight}, BottomLeft={BottomLeft}, BottomRight={BottomRight}")]
	[TypeConverter(typeof(CornerRadiusTypeConverter))]
	public struct CornerRadius
	{
		public double TopLeft { get; }

		public double TopRight { get; }

		public double BottomLeft { get; }

		public double BottomRight { get; }

		public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius)
		{
		}

		public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
		{
			TopLeft = topLeft;
			TopRight = topRight;
			BottomLeft = bottomLeft;
			BottomRight = bottomRight;
		}

		public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);

		public override bool Equals(object obj) => obj is CornerRadius c && TopLeft == c.TopLeft && TopRight == c.TopRight && BottomLeft == c.BottomLeft && BottomRight == c.BottomRight;

		public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);

		public static bool operator ==(CornerRadius left, CornerRadius right) => left.Equals(right);

		public static bool operator !=(CornerRadius left, CornerRadius right) => !left.Equals(right);
	}

	public enum LayoutAlignment
	{
		Start = 0,
		Center = 1,
		End = 2,
		Fill = 3
	}

	[Flags]
	enum LayoutExpandFlag
	{
		Expand = 4
	}

	[DebuggerDisplay("Alignment={Alignment}, Expands={Expands}")]
	[TypeConverter(typeof(LayoutOptionsConverter))]
	public struct LayoutOptions
	{
		int _flags;

		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

		public LayoutOptions(LayoutAlignment alignment, bool expands)
		{
			var a = (int)alignment;
			if (a < 0 || a > 3)
				throw new ArgumentOutOfRangeException();
			_flags = (int)alignment | (expands ? (int)LayoutExpandFlag.Expand : 0);
		}

		public LayoutAlignment Alignment
		{
			get => (LayoutAlignment)(_flags & 3);
			set => _flags = (_flags & ~3) | (int)value;
		}

		public bool Expands
		{
			get => (_flags & (int)LayoutExpandFlag.Expand) != 0;
			set => _flags = (_flags & 3) | (value ? (int)LayoutExpandFlag.Expand : 0);
		}
	}

	public enum GridUnitType
	{
		Absolute,
		Star,
		Auto
	}

	[DebuggerDisplay("{Value}.{GridUnitType}")]
	[TypeConverter(typeof(GridLengthTypeConverter))]
	public struct GridLength
	{
		public static GridLength Auto => new GridLength(1, GridUnitType.Auto);

		public static GridLength Star => new GridLength(1, GridUnitType.Star);

		public double Value { get; }

		public GridUnitType GridUnitType { get; }

		public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;

		public bool IsAuto => GridUnitType == GridUnitType.Auto;

		public bool IsStar => GridUnitType == GridUnitType.Star;

		public GridLength(double value) : this(value, GridUnitType.Absolute)
		{
		}

		public GridLength(double value, GridUnitType type)
		{
			if (value < 0 || double.IsNaN(value))
				throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
			if ((int)type < (int)GridUnitType.Absolute || (int)type > (int)GridUnitType.Auto)
				throw new ArgumentException("type is not a valid GridUnitType", nameof(type));
			Value = value;
			GridUnitType = type;
		}

		public override bool Equals(object obj) => obj is GridLength other && GridUnitType == other.GridUnitType && Math.Abs(Value - other.Value) < double.Epsilon;

		public override int GetHashCode() => GridUnitType.GetHashCode() * 397 ^ Value.GetHashCode();

		public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Value, GridUnitType);
	}

	[Flags]
	public enum FontAttributes
	{
		None = 0,
		Bold = 1 << 0,
		Italic = 1 << 1
	}

	public enum NamedSize
	{
		Default = 0,
		Micro = 1,
		Small = 2,
		Medium = 3,
		Large = 4,
		Body = 5,
		Header = 6,
		Title = 7,
		Subtitle = 8,
		Caption = 9
	}

	/// <summary>
	/// Font here has no Equals, GetHashCode, == or != of its own, unlike Xamarin.Forms, which
	/// defines them; Equals and GetHashCode fall back to the default ValueType versions, and
	/// comparing two Font values with == or != does not compile against this stub.
	/// </summary>
	public struct Font
	{
		public string FontFamily { get; private set; }

		public double FontSize { get; private set; }

		public NamedSize NamedSize { get; private set; }

		public FontAttributes FontAttributes { get; private set; }

		public bool IsDefault => FontFamily == null && FontSize == 0 && NamedSize == NamedSize.Default && FontAttributes == FontAttributes.None;

		public bool UseNamedSize => FontSize <= 0;

		public static Font Default => default(Font);

		public Font WithSize(double size) => new Font { FontFamily = FontFamily, FontSize = size, NamedSize = 0, FontAttributes = FontAttributes };

		public Font WithSize(NamedSize size) => new Font { FontFamily = FontFamily, FontSize = 0, NamedSize = size, FontAttributes = FontAttributes };

		public Font WithAttributes(FontAttributes fontAttributes) => new Font { FontFamily = FontFamily, FontSize = FontSize, NamedSize = NamedSize, FontAttributes = fontAttributes };

		public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };

		public static Font OfSize(string name, NamedSize size) => new Font { FontFamily = name, NamedSize = size };

		public static Font SystemFontOfSize(double size) => new Font { FontSize = size };

		public static Font SystemFontOfSize(NamedSize size) => new Font { NamedSize = size };

		public static Font SystemFontOfSize(double size, FontAttributes attributes) => new Font { FontSize = size, FontAttributes = attributes };

		public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes) => new Font { NamedSize = size, FontAttributes = attributes };

		public static Font BoldSystemFontOfSize(double size) => new Font { FontSize = size, FontAttributes = FontAttributes.Bold };
	}

	public enum TextAlignment
	{
		Start,
		Center,
		End
	}

	public enum LineBreakMode
	{
		NoWrap,
		WordWrap,
		CharacterWrap,
		HeadTruncation,
		TailTruncation,
		MiddleTruncation
	}

	[Flags]
	public enum TextDecorations
	{
		None = 0,
		Underline = 1 << 0,
		Strikethrough = 1 << 1
	}

	public enum TextType
	{
		Text,
		Html
	}

	public enum TextTransform
	{
		None,
		Default,
		Lowercase,
		Uppercase
	}

	public enum StackOrientation
	{
		Vertical,
		Horizontal
	}

	public enum ScrollOrientation
	{
		Vertical,
		Horizontal,
		Both,
		Neither
	}

	public enum ScrollToPosition
	{
		MakeVisible = 0,
		Start = 1,
		Center = 2,
		End = 3
	}

	public enum ScrollBarVisibility
	{
		Default,
		Always,
		Never
	}

	public enum SeparatorVisibility
	{
		Default = 0,
		None = 1
	}

	public enum ListViewCachingStrategy
	{
		RetainElement = 0,
		RecycleElement = 1 << 0,
		RecycleElementAndDataTemplate = RecycleElement | 1 << 1
	}

	public enum ListViewSelectionMode
	{
		None,
		Single
	}

	public enum TableIntent
	{
		Menu,
		Settings,
		Form,
		Data
	}

	public enum ToolbarItemOrder
	{
		Default,
		Primary,
		Secondary
	}

	public enum Aspect
	{
		AspectFit,
		AspectFill,
		Fill
	}

	public enum FlowDirection
	{
		MatchParent = 0,
		LeftToRight = 1,
		RightToLeft = 2
	}

	public enum ReturnType
	{
		Default,
		Done,
		Go,
		Next,
		Search,
		Send
	}

	public enum ClearButtonVisibility
	{
		Never,
		WhileEditing
	}

	public enum EditorAutoSizeOption
	{
		Disabled = 0,
		TextChanges = 1
	}

	public enum TargetPlatform
	{
		Other,
		iOS,
		Android,
		WinPhone,
		Windows
	}

	public enum TargetIdiom
	{
		Unsupported,
		Phone,
		Tablet,
		Desktop,
		TV,
		Watch
	}

	public enum GestureStatus
	{
		Started = 0,
		Running = 1,
		Completed = 2,
		Canceled = 3
	}

	[Flags]
	public enum SwipeDirection
	{
		Right = 1,
		Left = 2,
		Up = 4,
		Down = 8
	}

	[Flags]
	public enum AbsoluteLayoutFlags
	{
		None = 0,
		XProportional = 1 << 0,
		YProportional = 1 << 1,
		WidthProportional = 1 << 2,
		HeightProportional = 1 << 3,
		PositionProportional = 1 | 1 << 1,
		SizeProportional = 1 << 2 | 1 << 3,
		All = ~0
	}

	public enum WebNavigationEvent
	{
		Back = 1,
		Forward = 2,
		NewPage = 3,
		Refresh = 4
	}

	public enum WebNavigationResult
	{
		Success = 1,
		Cancel = 2,
		Timeout = 3,
		Failure = 4
	}
}
