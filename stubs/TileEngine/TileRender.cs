// Stands in for TileEngine.Core.TileRender, the map's render state: provider, centre and zoom level (MapChanged when
// either changes), the overlay elements, and the conversion between map coordinates and canvas pixels (the view's
// pixels, the view's centre showing the map's centre). Also the renderer the overlays draw with (MapRenderer), which
// makes textures from image data. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using Common.DependencyServices;
using Common.Overlay;
using RalsaRo.Geometry2D;
using TileEngine.TileProvider;

namespace TileEngine.Core
{
	public class TileRender
	{
		Double2 center;
		double zoomLevel;

		public TileRender(TileProviderBase provider)
		{
			TileProvider = provider;
		}

		public event EventHandler MapChanged;

		public TileProviderBase TileProvider { get; set; }

		public List<OverlayElementBase> OverlayElements { get; } = new List<OverlayElementBase>();

		public Double2 CanvasSize { get; set; }

		public Double2 Center
		{
			get => center;
			set
			{
				if (center.Equals(value))
					return;
				center = value;
				MapChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public double ZoomLevel
		{
			get => zoomLevel;
			set
			{
				if (zoomLevel == value)
					return;
				zoomLevel = value;
				MapChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public void AddOverlayElement(OverlayElementBase element)
		{
			lock (OverlayElements)
			{
				OverlayElements.Add(element);
			}
			element.Render = this;
		}

		public void RemoveOverlayElement(OverlayElementBase element)
		{
			lock (OverlayElements)
			{
				OverlayElements.Remove(element);
			}
		}

		double PixelsPerWorldUnit => (TileProvider?.TileSize ?? 256) * Math.Pow(2, ZoomLevel);

		Double2 ToWorld(Double2 map) => TileProvider?.MapToWorld(map) ?? map;

		public Double2 MapToCanvasSpace(Double2 map) => (ToWorld(map) - ToWorld(Center)) * PixelsPerWorldUnit + CanvasSize * 0.5;

		public Double2 CanvasToMapSpace(Double2 canvas)
		{
			var world = (canvas - CanvasSize * 0.5) / PixelsPerWorldUnit + ToWorld(Center);
			return TileProvider?.WorldToMap(world) ?? world;
		}
	}

	public class MapRenderer
	{
		public Texture CreateTexture(Stream data, string name)
		{
			if (data == null)
				return null;

			var bytes = new MemoryStream();
			data.CopyTo(bytes);
			return new ImageTexture(bytes.ToArray(), name);
		}
	}

	// An image of the size its PNG header gives (0 x 0 for other formats).
	class ImageTexture : Texture
	{
		public ImageTexture(byte[] data, string source) : base(PngSize(data, 16), PngSize(data, 20), source)
		{
		}

		static int PngSize(byte[] data, int offset) => data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'
			? data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]
			: 0;

		public override void Dispose()
		{
		}
	}
}
