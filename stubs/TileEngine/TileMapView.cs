// Stands in for Common.Controls.TileMapView, the tile-map view (an MR.Gestures content view over the tile engine), and
// Common.Controls.MapPosition (a map centre with a zoom level). Nothing is drawn: the view keeps its provider, render
// state (centre, zoom, overlays) and converts tapped view points to map coordinates. The canvas is the view's laid-out
// size times TileRenderPixelScale() (1 here); before the view is laid out (Layout(bounds)) it is empty and the view's
// top-left corner shows the map's centre. Host hooks, acting as the user does on the map: SendTap(point) (MR.Gestures)
// taps at a view point (Tapped, whose Center the app converts with PixelToMapSpace); SendTapAt(mapPosition) taps where
// that map position shows; SendMove(center, zoomLevel) pans and zooms (OtherThanTappedDetected, then MapChanged of the
// render). TakeScreenshot raises ScreenshotTaken with a blank image on the next turn of the main thread, as a frame would.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.BimEngine;
using Common.Overlay;
using RalsaRo.Geometry2D;
using TileEngine.Core;
using TileEngine.TileProvider;
using Xamarin.Forms;
using MR.Gestures;
using BitmapFont = BimServer.Rendering.BitmapFont.BitmapFont;

namespace Common.Controls
{
	public class TileMapView : MR.Gestures.ContentView, IDisposable
	{
		protected TileRender tileRender = new TileRender(null);
		protected MapRenderer renderer = new MapRenderer();
		protected View rendererView = new Xamarin.Forms.ContentView();
		protected BitmapFont font = new BitmapFont();

		TileProviderBase tileProvider;

		public TileMapView()
		{
			Content = rendererView;
			SizeChanged += (sender, e) => tileRender.CanvasSize = CanvasSize;
		}

		public event EventHandler OtherThanTappedDetected;
		public event EventHandler<byte[]> ScreenshotTaken;

		public TileProviderBase TileProvider
		{
			get => tileProvider;
			set
			{
				tileProvider = value;
				tileRender.TileProvider = value;
			}
		}

		public double ZoomLevel
		{
			get => tileRender.ZoomLevel;
			set => tileRender.ZoomLevel = value;
		}

		public Double2 Center
		{
			get => tileRender.Center;
			set => tileRender.Center = value;
		}

		public MapPosition Position
		{
			get => new MapPosition(Center, ZoomLevel);
			set
			{
				Center = value.Center;
				ZoomLevel = value.ZoomLevel;
			}
		}

		Double2 CanvasSize => Width > 0 && Height > 0 ? new Double2(Width, Height) * TileRenderPixelScale() : new Double2(0, 0);

		// A new render for the current provider, at the map's start position, keeping the overlay elements.
		protected void InitTileRender()
		{
			var old = tileRender;
			tileRender = new TileRender(TileProvider) { CanvasSize = CanvasSize };
			foreach (var element in old.OverlayElements)
			{
				tileRender.AddOverlayElement(element);
			}
		}

		public void AddOverlayElement(OverlayElementBase element) => tileRender.AddOverlayElement(element);

		public IReadOnlyList<OverlayElementBase> OverlayElements
		{
			get { lock (tileRender.OverlayElements) return tileRender.OverlayElements.ToList(); }
		}

		public void AnimateTo(MapPosition position, bool animated = true, double duration = 0.5) => Position = position;

		public double DefaultZoomLevel()
		{
			var size = Math.Min(CanvasSize.X, CanvasSize.Y);
			return size > 0 ? Math.Log(size / (TileProvider?.TileSize ?? 256), 2) : double.NaN;
		}

		public double TileRenderPixelScale() => 1;

		public Double2 PixelToMapSpace(Point point) => tileRender.CanvasToMapSpace(new Double2(point.X, point.Y) * TileRenderPixelScale());

		public void RequestRefresh()
		{
		}

		public void SetRendererVisibility(bool visible)
		{
			rendererView.IsVisible = visible;
		}

		public void TakeScreenshot()
		{
			Device.BeginInvokeOnMainThread(() => ScreenshotTaken?.Invoke(this, BlankImage.Png()));
		}

		public void Dispose()
		{
			lock (tileRender.OverlayElements)
			{
				tileRender.OverlayElements.Clear();
			}
		}

		public void SendTapAt(Double2 mapPosition)
		{
			var canvas = tileRender.MapToCanvasSpace(mapPosition) / TileRenderPixelScale();
			this.SendTap(new Point(canvas.X, canvas.Y));
		}

		public void SendMove(Double2 center, double zoomLevel)
		{
			OtherThanTappedDetected?.Invoke(this, EventArgs.Empty);
			Position = new MapPosition(center, zoomLevel);
		}
	}

	public class MapPosition
	{
		public Double2 Center;
		public double ZoomLevel;

		public MapPosition(Double2 center, double zoomLevel)
		{
			Center = center;
			ZoomLevel = zoomLevel;
		}

		// The zoom level at which a span of latitudes and longitudes fills one tile; the closest level (21) for a point.
		public static double ZoomFromLatLongSpan(double minLat, double maxLat, double minLon, double maxLon)
		{
			var zoom = Math.Min(Math.Log(360 / (maxLon - minLon), 2), Math.Log(180 / (maxLat - minLat), 2));
			return Math.Max(0, Math.Min(21, zoom));
		}
	}
}
