/*
 * Schedules background downloads of point-cloud nodes across a fixed set of lanes. Each lane is a
 * Task that drains one shared queue of nodes, and the loader records which local cache files were
 * used at each level. InvokeLoading replaces the queue and restarts every lane, and each new Task
 * first waits for that lane's previous one. StartDownloadLane filters nodes and calls node.Load
 * with the lane's own scratch buffers. Terminate and Dispose stop lanes by setting their flags and
 * waiting on their tasks. LRUPointFileCache keeps one cache object per level below cacheDepth and
 * saves them after enough touches or when forced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalsaRo.Geometry3D;

namespace BimServer.Rendering.PointClouds.Loading
{
	public class PointCloudLoader : IDisposable
	{
	  private readonly SynchronizedData<Queue<PointRenderNode>> PendingNodes;
	  private readonly LRUPointFileCache LevelFileCacher;
	  private readonly List<DownloadLane> Lanes = new List<DownloadLane>();

	  /// <summary>
	  /// One worker slot; its two 8 KB scratch buffers are reused across nodes, and the decode
	  /// steps, which take them by ref, may replace them with larger arrays.
	  /// </summary>
	  class DownloadLane
	  {
		public PointRenderNode ActiveNode = null;
		public bool TerminateInvoked = false;
		public int ID;
		public Task Task;
		public byte[] PrimaryBuffer = new byte[8192];
		public byte[] SecondaryBuffer = new byte[8192];
	  }


	  public PointCloudLoader(int laneCount, int cacheDepth, Func<string, LRUModelFileCache> fileCacheConstructor)
	  {
		Lanes = new List<DownloadLane>();
		LevelFileCacher = new LRUPointFileCache(cacheDepth, fileCacheConstructor);
		PendingNodes = new SynchronizedData<Queue<PointRenderNode>>(null);

		for (int i = 0; i < laneCount; i++)
		{
		  Lanes.Add(new DownloadLane{ ID = i });
		}
	  }

	  public void Dispose()
	  {
		// Each running lane is flagged and awaited in turn, then a forced save writes every
		// level's cache state regardless of the touch count.
		Lanes.ForEach((DownloadLane lane) =>
		{
		  if (lane.Task != null)
		  {
			lane.TerminateInvoked = true;
			lane.Task.Wait();
		  }

		  lane.TerminateInvoked = false;
		});

		LevelFileCacher.SaveCacheFiles(true);
	  }

	  /// <summary>
	  /// Derives the same local path that StartDownloadLane touched for this node and releases it
	  /// to the level cache; levels at or beyond the cache depth get a null path and nothing
	  /// happens.
	  /// </summary>
	  public void AllowCacheDeletion(PointRenderNode node)
	  {
		var cachePath = LevelFileCacher.GetCachePath(node.Level);
		if (cachePath == null)
		{
		  return;
		}

		var localPath = PointCloudPacketUtilities.LocalCacheFilePath(node, cachePath);
		LevelFileCacher.AllowCleanup(node.Level, localPath);
     }

	public void UpdateCacheInfo()
	{
		// With a cache depth of zero, level 0 has no path, so no save is attempted; otherwise
		// saving still waits until more than 100 files were touched.
		if (LevelFileCacher != null && LevelFileCacher.GetCachePath(0) != null && LevelFileCacher.GetCachePath(0) != "")
		{
			LevelFileCacher.SaveCacheFiles(false);
		}
	}

	public void InvokeLoading(IPointCloudService service, List<PointRenderNode> pendingNodes, ulong renderTimestamp, ViewFrustum viewFrustum, List<PlaneD> clipPlanes)
	  {
		// All lanes share this one queue, a copy of pendingNodes, so the caller's list can change
		// afterward without affecting the run.
		PendingNodes.Write((Queue<PointRenderNode> _) => new Queue<PointRenderNode>(pendingNodes));

		Lanes.ForEach(lane =>
		{
			var previousTask = lane.Task;
			if (previousTask != null)
			{
				lane.TerminateInvoked = true;
			}

			// The new Task waits for the previous one so two loops never share a lane's buffers,
			// then clears the flag the previous loop was told to stop on.
			lane.Task = Task.Run(() =>
			{
			  if (previousTask != null)
			  {
				previousTask.Wait();
				lane.TerminateInvoked = false;
			  }

				//Note this only starts a new download lane if the old one is finished
				StartDownloadLane(service, lane, renderTimestamp, viewFrustum, clipPlanes);
			});
		});
	  }

	  // This function gets run in a new Task
	  private void StartDownloadLane(IPointCloudService service, DownloadLane lane, ulong renderTimestamp, ViewFrustum viewFrustum, List<PlaneD> clipPlanes)
	  {
		  try
		  {
			  // Runs until the flag is set or the queue is empty; a flag set mid-load takes effect
			  // only after the current node finishes.
			  while (!lane.TerminateInvoked)
			  {
				  PointRenderNode node = null;

				  PendingNodes.SynchronizedRead((Queue<PointRenderNode> queue) =>
				  {
					  node = queue.Count > 0 ? queue.Dequeue() : null;
				  });
				  if (node == null)
				  {
					  break;
				  }


				  // Skips nodes whose buffer already exists or whose DrawTimestamp is not older
				  // than renderTimestamp.
				  if (node.IsDownloaded || node.DrawTimestamp >= renderTimestamp)
				  {
					  continue;
				  }


				  // Levels 0 and 1 bypass the frustum and score checks and load whenever queued
				  // and not clip-culled; deeper nodes also need a score of at least 25, as
				  // computed in UpdateScore.
				  if (node.Level > 1 && viewFrustum.BBoxIntersecting(node.BoundingBox) == ViewFrustum.IntersectStatus.Outside)
				  {
					  continue;
				  }


				  if (node.Level > 1 && node.Score < 25)
				  {
					  continue;
				  }


				  if (node.IsCulledByClipPlanes)
				  {
					  continue;
				  }

				  lane.ActiveNode = node;

				  // A null cacheDir, for a level beyond the cache depth, is passed through to the
				  // service, and no touch is recorded.
				  var cacheDir = LevelFileCacher.GetCachePath(node.Level);
				  node.Load(service, cacheDir, ref lane.PrimaryBuffer, ref lane.SecondaryBuffer);

				  if (cacheDir != null)
				  {
					  var localPath = PointCloudPacketUtilities.LocalCacheFilePath(node, cacheDir);
					  LevelFileCacher.Touch(node.Level, localPath);
				  }
			  }
		  }
		  catch (Exception)
		  {
			  //eat exceptions silently
		  }
		  finally
		  {
			  // Cleared here too, so a lane that stopped on the flag starts its next run
			  // unflagged.
			  lane.TerminateInvoked = false;

			  lane.ActiveNode = null;
		  }
	  }

	  public void Terminate()
	  {
		// Emptying the queue first makes each lane's loop exit at its next dequeue even if it
		// misses the flag.
		PendingNodes.Write((Queue<PointRenderNode> _) => new Queue<PointRenderNode>());

		Lanes.ForEach(lane => lane.TerminateInvoked = true);

		if (Lanes.Any(lane => lane.Task != null))
		{
		  Task.WaitAll(Lanes.Where(lane => lane.Task != null).Select((lane) => lane.Task).ToArray());
		}

		Lanes.ForEach(lane => lane.TerminateInvoked = false);
	  }

	  public bool IsLoading()
	  {
		// ActiveNode stays set from a lane's first loaded node until its loop ends, so this
		// reports true for a lane's whole remaining run, not only during a Load.
		return Lanes.Any(lane => lane.ActiveNode != null);
	  }

	  private class LRUPointFileCache
	  {
		private readonly LRUModelFileCache[] LevelCaches;

		private int NewFiles;
		public LRUPointFileCache(int levels, Func<string, LRUModelFileCache> fileCacheConstructor)
		{
		  // LevelCaches is still null while this runs, so GetCachePath returns a path for every
		  // level here.
		  LevelCaches = Enumerable.Range(0, levels).Select((i) => fileCacheConstructor(GetCachePath(i))).ToArray();
		}

		public void AllowCleanup(int level, string filePath)
		{
		  if (level >= LevelCaches.Length)
		  {
			return;
		  }
		  LevelCaches[level].RemoveFromExclusion(filePath);
		}

		public void Touch(int level, string filePath)
		{
		  if (level >= LevelCaches.Length)
		  {
			return;
		  }
		  // Counted atomically because lanes touch files concurrently; the count gates
		  // SaveCacheFiles.
		  Interlocked.Increment(ref NewFiles);
		  LevelCaches[level].Touch(filePath);
		}

		public void SaveCacheFiles(bool force = false)
		{
		  if (NewFiles <= 100 && !force)
		  {
			return;
		  }

		  Interlocked.Exchange(ref NewFiles, 0);

		  for (int level = 0; level < LevelCaches.Length; level++)
		  {
			// The predicate's thresholds grow with level: level 0 uses inUse > 500 or inUse > 0.9
			// * available / 500, while level 2 uses inUse > 900 or inUse > 0.9 * available / 1500.
			LevelCaches[level].SaveCacheFile((inUse, available) => inUse > 500 + level * 200 || inUse > 0.9 * available / (500 + level * 500));
		  }
		}

		public string GetCachePath(int level)
		{
		  if (LevelCaches != null && level >= LevelCaches.Length)
		  {
			return null;
		  }

		  if (LevelCaches != null && LevelCaches[level] == null)
		  {
			return null;
		  }

		  // Each level with a cache maps to its own folder under the system temp path, for example
		  // level 2 to "points2".
		  return Path.Combine(Path.GetTempPath(), "points" + level);
		}
	  }
	}
}
