// Stands in for Common.Overlay, the map's overlay elements: polygons (rooms, buildings), text signs (labels, cluster
// counts) and bitmaps (location spots), each shown or hidden by Visible. They keep what the app puts on the map; nothing
// is drawn. A text sign counts as hit within SignRadius view units of its position, as the sign's bubble would be.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using RalsaRo.Geometry2D;
using TileEngine.Core;
using TileEngine.TileProvider;
using BitmapFont = BimServer.Rendering.BitmapFont.BitmapFont;

namespace Common.Overlay
{
	public abstract class OverlayElementBase
	{
		protected OverlayElementBase(TileProviderBase provider)
		{
			TileProvider = provider;
		}

		public TileProviderBase TileProvider { get; }

		public TileRender Render { get; internal set; }

		public bool Visible { get; set; } = true;
	}

	public class PolygonOverlayElement : OverlayElementBase
	{
		// isOutline: the points are the polygon's outline; otherwise they are its triangles, three points each.
		public PolygonOverlayElement(TileProviderBase provider, List<Double2> points, bool isOutline = false) : base(provider)
		{
			Points = points;
			IsOutline = isOutline;
		}

		public List<Double2> Points { get; }

		public bool IsOutline { get; }

		public bool ScaleWithZoom { get; set; }

		public uint Color { get; set; }
	}

	public enum TextDrawingMode
	{
		PerSign,
		PerTarget
	}

	public class TextSignOverlayElement : OverlayElementBase
	{
		const double SignRadius = 20;

		readonly List<Sign> signs = new List<Sign>();

		public TextSignOverlayElement(TileProviderBase provider, BitmapFont font) : base(provider)
		{
		}

		public class Sign
		{
			public string Text;
			public Double2 Position;
			public uint Color;
		}

		public TextDrawingMode DrawingMode { get; set; }

		public uint TextColor { get; set; }

		public IReadOnlyList<Sign> Signs => signs;

		public Sign AddSign(string text, Double2 position, uint color)
		{
			var sign = new Sign { Text = text, Position = position, Color = color };
			signs.Add(sign);
			return sign;
		}

		public bool ContainsPoint(Double2 mapPoint, double pixelScale, TileMapView view) => GetSignAtPosition(mapPoint, pixelScale) != null;

		public Sign GetSignAtPosition(Double2 mapPoint, double pixelScale)
		{
			if (Render == null)
				return null;

			var point = Render.MapToCanvasSpace(mapPoint);
			return signs
				.Select(s => (Sign: s, Distance: point.Dist(Render.MapToCanvasSpace(s.Position))))
				.Where(s => s.Distance <= SignRadius * pixelScale)
				.OrderBy(s => s.Distance)
				.Select(s => s.Sign)
				.FirstOrDefault();
		}
	}

	public class BitmapOverlayElement : OverlayElementBase
	{
		readonly List<Bitmap> bitmaps = new List<Bitmap>();

		public BitmapOverlayElement(TileProviderBase provider, MapRenderer renderer) : base(provider)
		{
		}

		public class Bitmap
		{
			public Double2 Position;
			public Texture Texture;
			public Double2 Size;
			public double Rotation;
		}

		public IReadOnlyList<Bitmap> Bitmaps => bitmaps;

		public void ClearBitmaps() => bitmaps.Clear();

		public void AddBitmap(Double2 position, Texture texture, Double2 size, double rotation)
		{
			bitmaps.Add(new Bitmap { Position = position, Texture = texture, Size = size, Rotation = rotation });
		}
	}
}
