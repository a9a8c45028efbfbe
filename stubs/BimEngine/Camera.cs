// Stands in for Common.BimEngine.Camera, the 3D engine's camera: eye position and view direction in render space (the
// model's coordinates less LoadedModelData.RenderOffset), field of view, near and far distance and screen size, and the
// view and projection matrices the renderers draw with.
using System;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;

namespace Common.BimEngine
{
	public class Camera
	{
		public Double3 EyePos { get; set; }

		public Double2 ScreenResolution { get; set; } = new Double2(1, 1);

		public double FieldOfViewY { get; set; } = Math.PI / 3;

		public double Near { get; } = 0.1;

		public double Far { get; } = 10000;

		public Double3 ViewDirection { get; set; } = new Double3(0, 0, -1);

		public Double3 GetViewDirection() => ViewDirection;

		public Double4x4 GetViewMatrix() => Viewing.LookAt(EyePos, EyePos + ViewDirection);

		public Double4x4 GetProjectionMatrix(double aspect) => Viewing.ProjectionFOV(aspect, Viewing.FovToZoom(FieldOfViewY), Near, Far);
	}
}
