/*
 * Combines point-cloud processing data with an optional capture group, capture element and world
 * transform, and precomputes a step and scale for each layer. Every constructor sets
 * ProcessingData before calling SetScalesAndSteps, which reads it. CachePath prefers the capture
 * element's path and otherwise returns the path stored by the cache-path constructor.
 */
using BimServer.Rendering.PointClouds.Contracts;
using RalsaRo.Geometry3D;

using System;

namespace BimServer.Rendering.PointClouds
{

	public class PointRenderGroup
	{
		public ViewCaptureGroup CaptureGroup { get; private set; }
        public ViewCaptureElement CaptureElement { get; private set; }
        public PointCloudProcessingData ProcessingData { get; private set; }
		public double[] Scales { get; private set; }
		public double[] Steps { get; private set; }
		public Double4x4 WorldTransform;
		private readonly string _cachePath;
		public PointRenderGroup(PointCloudProcessingData processingData,
			ViewCaptureGroup group,
			ViewCaptureElement element)
		{
			this.CaptureGroup = group;
			this.CaptureElement = element;
			ProcessingData = processingData;
			this.WorldTransform = Double4x4.Identity;
            SetScalesAndSteps();
		}
		public PointRenderGroup(PointCloudProcessingData processingData,
			ViewCaptureGroup group,
			ViewCaptureElement element,
			Double4x4 worldTransform)
		{
			this.CaptureGroup = group;
			this.CaptureElement = element;
			ProcessingData = processingData;
			this.WorldTransform = worldTransform;
            SetScalesAndSteps();
		}
		/// <summary>
		/// Leaves CaptureGroup and CaptureElement null and does not assign WorldTransform.
		/// </summary>
		public PointRenderGroup(PointCloudProcessingData processingData, string cachePath)
		{
			_cachePath = cachePath;
			ProcessingData = processingData;
			SetScalesAndSteps();
		}

		/// <summary>
		/// The step halves with each layer, and the scale is the step divided by 65536; for
		/// example, Step 1.0 with three layers gives steps 1, 0.5, 0.25 and scales 1/65536,
		/// 1/131072, 1/262144.
		/// </summary>
		private void SetScalesAndSteps()
		{
            Steps = new double[ProcessingData.NumberOfLayers];
            Scales = new double[ProcessingData.NumberOfLayers];
            for (int i = 0; i < ProcessingData.NumberOfLayers; i++)
            {
                Steps[i] = ProcessingData.Step / Math.Pow(2, i);
                Scales[i] = Steps[i] / 65536;
            }
		}

		public PointRenderNode[] PointRenderNodes { get; set; }
		public string CachePath 
		{ 
			get
			{
                // Falls back to the stored path when no capture element is set, as with the
                // cache-path constructor.
                if (CaptureElement == null)
                {
                    if (_cachePath == null) return null;
					return _cachePath;
                }
				return CaptureElement.CachePath;
			}
		}

	}
}
