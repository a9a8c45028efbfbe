// Stands in for Common.Controls.ThreeDView, the 3D view of a building's model (a Xamarin.Forms view over the engine): no
// rendering. It keeps the scene, camera, picking and cut state the app sets and reads. Host hooks, acting as the user does
// on the model: SendTap(x, y, element, clickPosition) taps at a view point that hits the element with that id at that world
// position (element 0: nothing is hit), raising Tapped (with the point, or null on a miss) and, when picking is on and an
// element is hit, ElementSelected; SendRotate(direction) turns the camera (Rotated, with yaw and pitch change in degrees);
// SendMove(position) moves the camera to a world position (Moved). World positions are the model's coordinates, render
// positions those less LoadedModelData.RenderOffset. TakeScreenshot raises ScreenshotTaken with a blank image and
// DisposeGPUBuffers raises GPUBuffersDisposed, both on the next turn of the main thread, as a frame would.
using System;
using System.Linq;
using Common.BimEngine;
using Common.BimEngine.Loader;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using Xamarin.Forms;

namespace Common.Controls
{
	public class ThreeDView : ContentView, IDisposable
	{
		public readonly Engine engine = new Engine();

		readonly ContentView rendererView = new ContentView();

		public ThreeDView(Action engineReady)
		{
			Content = rendererView;
			Device.BeginInvokeOnMainThread(() => engineReady?.Invoke());
		}

		public event EventHandler<Point?> Tapped;
		public event EventHandler<Double2> Rotated;
		public event EventHandler<Double3> Moved;
		public event EventHandler<int> ElementSelected;
		public event EventHandler GPUBuffersDisposed;
		public event EventHandler<byte[]> ScreenshotTaken;

		public int BuildingID { get; private set; }

		public LoadedModelData Scene { get; private set; }

		public bool FreeMode { get; set; }

		public bool CanFreeMode => true;

		public bool PickingEnabled { get; set; } = true;

		public bool AllowElevationControl { get; set; }

		public bool IsCutting { get; private set; }

		public int SelectedElement { get; private set; }

		public Double3 ClickPosition { get; private set; }

		public Double3 ClickDirection { get; private set; }

		public Double3 CameraDirection
		{
			get => Camera.ViewDirection;
			set => Camera.ViewDirection = value.Normalize();
		}

		public double FieldOfViewY => Camera.FieldOfViewY;

		public Camera Camera { get; set; } = new Camera();

		Double3 RenderOffset => Scene?.RenderOffset ?? Double3.Zero;

		public Double3 Position => Camera.EyePos + RenderOffset;

		public void SetScene(int buildingID, LoadedModelData data)
		{
			BuildingID = buildingID;
			Scene = data;
			SelectedElement = 0;
		}

		public Double3 GetModelCenterPoint()
		{
			var boxes = Scene?.Nodes?.Where(n => n.WorldBoundingBox != null).Select(n => n.WorldBoundingBox).ToList();
			if (boxes == null || boxes.Count == 0)
			{
				return RenderOffset;
			}

			var min = new Double3(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z));
			var max = new Double3(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z));
			return (min + max) * 0.5 + RenderOffset;
		}

		public void SetPosition(Double3 position)
		{
			Camera.EyePos = position - RenderOffset;
		}

		public void CutAtSelection(bool cut)
		{
			IsCutting = cut;
		}

		public void DeselectElement(bool refresh = true)
		{
			SelectedElement = 0;
		}

		public void RequestRefresh(bool force = false)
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

		public void DisposeGPUBuffers()
		{
			Device.BeginInvokeOnMainThread(() => GPUBuffersDisposed?.Invoke(this, EventArgs.Empty));
		}

		public void Dispose()
		{
			Scene = null;
		}

		public void SendTap(double x, double y, int element, Double3 clickPosition)
		{
			if (element <= 0)
			{
				Tapped?.Invoke(this, null);
				return;
			}

			ClickPosition = clickPosition;
			ClickDirection = (clickPosition - Position).Normalize();
			Tapped?.Invoke(this, new Point(x, y));

			if (PickingEnabled)
			{
				SelectedElement = element;
				ElementSelected?.Invoke(this, element);
			}
		}

		public void SendRotate(Double3 direction)
		{
			var old = CameraDirection;
			CameraDirection = direction;
			var now = CameraDirection;
			Rotated?.Invoke(this, new Double2(Degrees(Math.Atan2(now.X, -now.Z) - Math.Atan2(old.X, -old.Z)), Degrees(Math.Asin(now.Y) - Math.Asin(old.Y))));
		}

		public void SendMove(Double3 position)
		{
			SetPosition(position);
			Moved?.Invoke(this, position);
		}

		static double Degrees(double radians) => radians * 180 / Math.PI;
	}
}
