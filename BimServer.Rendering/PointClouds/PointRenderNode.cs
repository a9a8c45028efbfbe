/*
 * One node of a point-cloud level tree. Its key and level fix a cubic bounding box, and a
 * screen-size score drives whether the loader fetches it. Its GPU buffer is held in a
 * SynchronizedData that Load fills through the service's callback and Dispose empties. The tree is
 * built recursively from processing nodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalsaRo.Geometry3D;
using BimServer.Rendering.PointClouds.Contracts;
using BimServer.Rendering.PointClouds.Loading;

namespace BimServer.Rendering.PointClouds
{
  public class PointRenderNode
  {
    public bool IsInFrustum { get; set; }
    public bool IsCulledByClipPlanes { get; set; }

	public int PointCount { get; private set; }

	public string Key { get; private set; }
	public int Level { get; private set; }
	public Float3 PatchOffset { get; private set; }

	public PointRenderNode[] Children { get; private set; }
	public PointRenderGroup PointGroup { get; private set; }

	public AABB BoundingBox;
	public Double4 BoundingSphere;

	public double Score { get; set; }

	public ulong DrawTimestamp { get; set; }

	public bool IsOnGPU
	{
		get
		{
            // IsOnGPU also requires the buffer to be loaded and not disposed; IsDownloaded, which
            // the loader uses to skip nodes, only needs a buffer object.
            var buffer = GPUBuffer.UnsafeRead();
			return buffer != null && buffer.Buffer != null && buffer.Buffer.IsLoaded && !buffer.Buffer.IsDisposed;
		}
	}

	public bool IsDownloaded
	{
		get
		{
            var buffer = GPUBuffer.UnsafeRead();
			return buffer != null && buffer.Buffer != null;
		}
	}

	public readonly SynchronizedData<GPUBuffer> GPUBuffer = new SynchronizedData<GPUBuffer>(null);

    //gpuLoader gets called to load the node to GPU
	private readonly Func<byte[], int, int, GPUBuffer> GPULoader;

	public PointRenderNode(string key, int layer, PointRenderGroup context, Func<byte[], int, int, GPUBuffer> gpuLoader, PointRenderNode[] children = null)
	{
		Key = key;
		Level = layer;
		PointGroup = context;
		GPULoader = gpuLoader;
		// A key like "3_1_2" at step 10 gives offset (30, 10, 20), a box from there to (40, 20,
		// 30), and a sphere centered at (35, 15, 25) with radius half the diagonal, about 8.66;
		// the "root" key starts at the origin.
		PatchOffset = key != "root" ? InverseGridMap(key, context.Steps[layer]) : new Float3(0f, 0f, 0f);
		Children = children;
		BoundingBox = new AABB(PatchOffset.ToDouble3(), PatchOffset.ToDouble3() + new Double3(PointGroup.Steps[Level], PointGroup.Steps[Level], PointGroup.Steps[Level]));
		BoundingSphere = new Double4(BoundingBox.Center, (BoundingBox.Max - BoundingBox.Min).Length() * 0.5);
		DrawTimestamp = 0;
	}

	public void Load(IPointCloudService service, string cacheDir, ref byte[] primaryBuffer, ref byte[] secondaryBuffer)
	{
		if (GPULoader == null)
		{
			return;
		}
		if (IsDownloaded)
		{
			return;
		}

		Action<byte[], int, int> downloadAction = (byte[] downloadedByteBuffer, int length, int pointCount) =>
		{
			// The GPU loader runs inside the write on GPUBuffer, and PointCount is set from the
			// GPUBuffer it returns.
			if (length > 0)
			{
				GPUBuffer.Write((GPUBuffer _) =>
				{
					var result = GPULoader(downloadedByteBuffer, length, pointCount);
					PointCount = result.PointCount;
					return result;
				});
			}
		};

		service.GetPointsBuffer(this, downloadAction, cacheDir, ref primaryBuffer, ref secondaryBuffer);
	}

	public void Dispose()
	{
		// Setting the buffer to null makes IsDownloaded false, so a disposed node can be queued
		// and loaded again.
		GPUBuffer.Write((GPUBuffer gpuBuffer) =>
		{
			if (gpuBuffer != null)
			{
				gpuBuffer.Dispose();
			}
			return null;
		});
	}

	public bool CulledByClipPlanes(List<PlaneD> clipPlanes)
	{
      if (clipPlanes.Count == 0)
      {
        return false;
      }
      // A node is culled when any plane's signed distance to the negated sphere center is at least
      // the radius; an empty plane list never culls.
      if (clipPlanes.Any(plane => plane.PointDistanceSigned(-BoundingSphere.XYZ) >= BoundingSphere.W))
      {
        return true;
      }
      return false;
    }

	public void UpdateScore(int imageHeight, Double4x4 inverseView, Double4x4 projection)
	{
		var invYScale = 1.0 / projection.M22;

		// Score is imageHeight / 2 * M22 * radius / distance from the sphere center to the
		// position in row 4 of inverseView: height 1000, M22 2, radius 8.66 and distance 100 give
		// 86.6, while distance 400 gives about 21.7, under the loader's cutoff of 25.
		Score = ((double)imageHeight / 2.0 * (BoundingSphere.W / (invYScale * BoundingSphere.XYZ.Dist(new Double3(inverseView.M41, inverseView.M42, inverseView.M43)))));
		if (Level == 0)
		{
			// Level 0 gets 1 + Score squared, so its score is at least 1.
			Score = 1.0 + Math.Pow(Score, 2);
		}
	}

	private static Float3 InverseGridMap(string address, double step)
	{
		var split = address.Split('_');
		return new Float3((float)step * float.Parse(split[0], CultureInfo.InvariantCulture), (float)step * float.Parse(split[1], CultureInfo.InvariantCulture), (float)step * float.Parse(split[2], CultureInfo.InvariantCulture));
	}

    public static PointRenderNode FromProcessingNode(PointCloudProcessingNode processingNode, PointRenderGroup context, Func<byte[], int, int, GPUBuffer> gpuLoader)
    {
		// Children are built first, depth first, so the whole subtree exists before its parent.
		var childRenderNodes = processingNode.Children.Select((child) => FromProcessingNode(child, context, gpuLoader)).ToArray();
		return new PointRenderNode(processingNode.Key, processingNode.Layer, context, gpuLoader, childRenderNodes);
    }
  }
}
