/*
 * Clips the scene's triangles against cut planes on the CPU and packs the surviving pieces into
 * two GL array buffers, one for opaque nodes and one for transparent nodes. It later draws or
 * ray-picks straight from those buffers. RenderToTFB must run first: it fills both buffers and
 * sets numTriangles and numTransparentTriangles, which RenderFromTFB and PickFromTFB use as draw
 * counts. FillBuffer hands each visible node to ClipNode on a thread-pool task through four
 * rotating OutputBuffer slots, while every GL upload stays on the calling thread. Each vertex is
 * twelve floats: position, normal, RGBA color and a face id split in two halves.
 */
using System;
using OpenTK;
using Common;
using OpenTK.Graphics.ES20;
using System.Linq;
using BimServer.Rendering;
using System.Collections.Generic;
using System.Threading.Tasks;
using ExifLib;
using Android.Graphics;
using Android.Content;
using RalsaRo.Geometry3D;
using Common.DependencyServices;
using RalsaRo.Geometry2D;


namespace Common.Droid.GLRenderer
{
	public class SceneRendererAR : SceneRenderer, ISceneRendererAR
	{
		/// <summary>
		/// The GL buffer handles stay 0 until the first RenderToTFB creates them, and the triangle
		/// counts stay -1 until a fill has run.
		/// </summary>
		protected int feedbackBuffer = 0;
		protected int feedbackBufferTransparent = 0;
		protected int numTriangles = -1;
		protected int numTransparentTriangles = -1;
		/// <summary>
		/// Shader programs are built lazily on first use; 0 means not yet created.
		/// </summary>
		protected int fromProgram = 0;
		protected int pickProgram = 0;

		/// <summary>
		/// 3 vertices × 12 floats × 4 bytes = 144 bytes per triangle.
		/// </summary>
		protected const int bytesPerTriangle = 144;


		public SceneRendererAR(Renderer r, bool texture3dsupport) : base(r, texture3dsupport)
		{

		}

		/// <summary>
		/// Fetching the code clears GL's pending error flag; the value is not reported.
		/// </summary>
		static protected void CheckError(string call="")
		{
			OpenTK.Graphics.ES30.ErrorCode err = OpenTK.Graphics.ES30.GL.GetErrorCode();
		}

		/// <summary>
		/// Scratch space for one clipping task. Buffer starts at 36000 floats (1000 triangles) and
		/// may be replaced by a larger array from ClipNode. BufferSize is in bytes. MRE starts
		/// signaled, so a new slot counts as free.
		/// </summary>
		private class OutputBuffer
		{
			public int BufferSize = 0;
			public float[] Buffer = new float[36000];
			public System.Threading.ManualResetEvent MRE = new System.Threading.ManualResetEvent(true);
		}


		/// <summary>
		/// Returns the number of triangles written to target, starting at index 0 each call. It may
		/// swap target for a doubled copy, so the caller's slot keeps the larger array for later
		/// nodes.
		/// </summary>
		private int ClipNode(SlimNode sn, List<Float4> cutplanes, ref float[] target)
		{
			var verts = sn.VertexBuffer.ReadShortIndices();
			var faceids = sn.VertexIDBuffer.ReadIndices();
			var indices = sn.IndexBuffer.ReadUShortIndices();

			int idoffset = sn.IDOffset;

			int nodetrianglecount = 0;
			int fillIndex = 0;

			List<Float4> cutplanes2 = new List<Float4>();

			Float3[] faceverts = new Float3[3];

			List<Float3> lverts1 = new List<Float3>();
			List<Float3> lverts2 = new List<Float3>();

			Func<int, Float3> getpos = i =>
			{
				// Each vertex takes four shorts. The first three are position scaled by 1/32768
				// into [-1, 1), then moved to world space by the node's World matrix.
				i <<= 2;
				Float3 p = new Float3(verts[i + 0] / 32768.0f, verts[i + 1] / 32768.0f, verts[i + 2] / 32768.0f);
				return sn.World.TransformCoordinate(p);
			};

			Float4 defaultcolor = new Float4(sn.Color.X, sn.Color.Y, sn.Color.Z, sn.Alpha);

			for (int i = 0; i < indices.Length; i += 3)
			{
				int vi1 = indices[i + 0];
				int vi2 = indices[i + 1];
				int vi3 = indices[i + 2];

				// The face id comes from the triangle's first vertex: its low 20 bits plus the
				// node's IDOffset.
				int gid = (faceids[vi1] & 0xfffff) + idoffset;

				// Without a mask entry, 0xff000000 is used, which means visible with no color
				// override. A mask entry whose top byte is zero hides the face.
				uint mask = newmask != null && gid < newmask.Length ? newmask[gid] : 0xff000000;

				if ((mask & 0xff000000) != 0)
				{
					lverts1.Clear();
					List<Float3> lverts = lverts1;

					lverts.Add(getpos(vi1));
					lverts.Add(getpos(vi2));
					lverts.Add(getpos(vi3));

					cutplanes2.Clear();
					bool anyOutside = false;

					foreach (var cutplane in cutplanes)
					{
						int insideCount = 0;
						foreach (var p in lverts)
						{
							// A point is inside when dot(p, n) + W >= 0. If no vertex is inside,
							// the triangle is dropped. If only some vertices are inside, the plane
							// goes into cutplanes2 for real clipping. Planes with all three
							// vertices inside are skipped.
							if (p.X * cutplane.X + p.Y * cutplane.Y + p.Z * cutplane.Z >= -cutplane.W)
							{
								insideCount++;
							}
						}
						if (insideCount == 0)
						{
							anyOutside = true;
							break;
						}
						else if (insideCount < 3)
						{
							cutplanes2.Add(cutplane);
						}
					}

					if (!anyOutside)
					{
						// The normal comes from the unclipped triangle. Clipping keeps the same
						// plane, so it stays valid for every piece.
						var normal = Float3.Cross(lverts[1] - lverts[0], lverts[2] - lverts[0]).Normalize();

						foreach (var f in cutplanes2)
						{
							// Polygon clipping plane by plane, alternating between the two lists
							// so the input is never overwritten while it is read.
							List<Float3> lvertsout = lverts == lverts1 ? lverts2 : lverts1;

							lvertsout.Clear();

							Float3 prev = lverts.Last();
							float prevdot = prev.Dot(f.XYZ) + f.W;

							foreach (var curr in lverts)
							{
								float currdot = curr.Dot(f.XYZ) + f.W;

								// if prev and current are in different sides of the plane
								if (prevdot * currdot < 0)
								{
									// Example: prevdot 2 and currdot -1 give factor 2/3. The new
									// point is prev/3 + 2·curr/3, whose signed distance is 2/3 −
									// 2/3 = 0, on the plane.
									float factor = prevdot / (prevdot - currdot);
									lvertsout.Add(prev * (1 - factor) + curr * factor);
								}

								if (currdot >= 0)
								{
									lvertsout.Add(curr);
								}

								prev = curr;
								prevdot = currdot;
							}

							lverts = lvertsout;

							// Fewer than three vertices means nothing is left of the face.
							if (lverts.Count < 3)
								break;
						}

						if (lverts.Count >= 3)
						{
							uint color = mask & 0x00ffffff;
							// The low 24 bits override the color as RGB. For example, 0xff8000
							// gives (1, 0.502, 0). Alpha is capped at 0.99.
							Float4 facecolor = color > 0 ? new Float4((color >> 16 & 0xff) / 255.0f, (color >> 8 & 0xff) / 255.0f, (color & 0xff) / 255.0f, Math.Min(0.99f, sn.Alpha)) : defaultcolor;

							Float4 color4 = facecolor;
							faceverts[0] = lverts[0];
							// Fan triangulation from vertex 0: a polygon of n vertices becomes n −
							// 2 triangles.
							for (int j = 1; j < lverts.Count - 1; j++)
							{
								faceverts[1] = lverts[j];
								faceverts[2] = lverts[j + 1];

								// fillIndex and the length are both multiples of 36. So passing
								// this check guarantees room for the full 36 floats of the
								// triangle.
								if (fillIndex + 12 >= target.Length)
								{
									float[] newtarget = new float[target.Length * 2];
									target.CopyTo(newtarget, 0);
									target = newtarget;
								}

								foreach (var fv in faceverts)
								{
									target[fillIndex++] = fv.X;
									target[fillIndex++] = fv.Y;
									target[fillIndex++] = fv.Z;
									target[fillIndex++] = normal.X;
									target[fillIndex++] = normal.Y;
									target[fillIndex++] = normal.Z;
									target[fillIndex++] = color4.X;
									target[fillIndex++] = color4.Y;
									target[fillIndex++] = color4.Z;
									target[fillIndex++] = color4.W;
									// The id is stored as two floats holding the low 16 bits and
									// the rest. For example, 70000 becomes 4464 and 1.
									target[fillIndex++] = (gid & 0xffff);
									target[fillIndex++] = (gid >> 16);
								}

								nodetrianglecount++;
							}
						}
					}
				}
			}
			return nodetrianglecount;
		}

		private int FillBuffer(bool transparent, int buffer, List<Float4> cutplanes, int tribuffersize)
		{
			GL.BindBuffer(BufferTarget.ArrayBuffer, buffer);
			// Allocates the full capacity up front with no data. At the initial 1,000,000
			// triangles this is 144,000,000 bytes.
			OpenTK.Graphics.ES30.GL.BufferData(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, new IntPtr(bytesPerTriangle * tribuffersize), IntPtr.Zero, OpenTK.Graphics.ES30.BufferUsage.StaticDraw);

			int buffersCount = 4;
			List<OutputBuffer> outputBuffers = new List<OutputBuffer>();
			for (int i = 0; i < buffersCount; i++)
			{
				outputBuffers.Add(new OutputBuffer());
			}

			int bufferOffset = 0;

			int nodeCount = 0;
			int triangleCount = 0;
			int nextBuf = 0;
			var t1 = DateTime.Now;
			bool exceededBufferSize = false;

			// Runs on the calling thread, where the GL context lives. Chunks go in back to back at
			// bufferOffset. A chunk that would pass the capacity is dropped and flags an overflow.
			// BufferSize is reset either way, so no chunk is uploaded twice.
			Action<OutputBuffer> dumpBuffer = (b) =>
			{
				if (b.BufferSize > 0)
				{
					if (bufferOffset + b.BufferSize <= bytesPerTriangle * tribuffersize)
					{
						OpenTK.Graphics.ES30.GL.BufferSubData(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, new IntPtr(bufferOffset), new IntPtr(b.BufferSize), b.Buffer);
						bufferOffset += b.BufferSize;
					}
					else
					{
						exceededBufferSize = true;
					}
				}
				b.BufferSize = 0;
			};

			foreach (var sn in nodes)
			{
				// Only nodes of the requested transparency that are not culled by the planes get
				// clipped.
				if (sn.IsTransparent == transparent && !sn.Cull(cutplanes))
				{
					var nodeTriangleCount = sn.IndexBuffer.Count / 3;

					nodeCount++;
					triangleCount += nodeTriangleCount;

					OutputBuffer tempbuffer = null;
					// Polls the slots round-robin, waiting 10 ms on each, until one has finished
					// its previous node.
					while (tempbuffer == null)
					{
						if (outputBuffers[nextBuf].MRE.WaitOne(10))
						{
							tempbuffer = outputBuffers[nextBuf];
						}
						nextBuf = (nextBuf + 1) % outputBuffers.Count;
					}
					// The slot's previous result must be uploaded before Reset and the new task
					// reuse its array from index 0.
					dumpBuffer(tempbuffer);
					tempbuffer.MRE.Reset();

					// Once an overflow is seen and a larger retry is still allowed, no further
					// nodes are clipped. The slot is set again so the final wait cannot block on
					// it.
					if (exceededBufferSize && tribuffersize < 2_000_000)
					{
						exceededBufferSize = true;
						tempbuffer.MRE.Set();
						break;
					}
					else
					{
						// Only the CPU clipping runs on the pool. The event is set when the result
						// is ready to upload.
						Task.Run(() =>
							{
								tempbuffer.BufferSize = ClipNode(sn, cutplanes, ref tempbuffer.Buffer) * bytesPerTriangle;
								tempbuffer.MRE.Set();
							});
					}
				}
			}

			// Waits for every outstanding task, then uploads what each slot still holds.
			foreach (var b in outputBuffers)
			{
				b.MRE.WaitOne();
				dumpBuffer(b);
			}

			// Retries with double the capacity. The first call uses 1,000,000 and retries once at
			// 2,000,000. At that size, overflowing chunks are dropped and the partial buffer is
			// kept.
			if (exceededBufferSize && tribuffersize < 2_000_000)
			{
				return FillBuffer(transparent, buffer, cutplanes, tribuffersize * 2);
			}

			var t2 = DateTime.Now;

			GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

			// Triangles actually uploaded, derived from bytes written.
			return bufferOffset / bytesPerTriangle;
		}

		public virtual void RenderToTFB(List<Float4> cutplanes)
		{
			if (feedbackBuffer == 0)
			{
				GL.GenBuffers(1, out feedbackBuffer);
				GL.GenBuffers(1, out feedbackBufferTransparent);
			}

			// Only the first 14 cut planes are used.
			if (cutplanes.Count > 14)
				cutplanes = cutplanes.Take(14).ToList();

			// Opaque triangles are filled before transparent ones. Each list goes into its own
			// buffer, and its count is stored for drawing.
			numTriangles = FillBuffer(false, feedbackBuffer, cutplanes, 1000_000);
			numTransparentTriangles = FillBuffer(true, feedbackBufferTransparent, cutplanes, 1000_000);
		}

		protected void SetupPlanes(int program, List<Float4> planes)
		{
			// Uniforms the shader does not declare return -1 and are skipped.
			int planecount = GL.GetUniformLocation(program, "PlaneCount");
			if (planecount >= 0)
			{
				GL.Uniform1(planecount, planes.Count);
			}
			for (int i = 0; i < planes.Count; i++)
			{
				int planehandle = GL.GetUniformLocation(program, $"Planes[{i}]");
				if (planehandle >= 0)
				{
					GL.Uniform4(planehandle, new Vector4(planes[i].X, planes[i].Y, planes[i].Z, planes[i].W));
				}
			}
		}

		public void RenderFromTFB(List<Float4> maskplanes, Texture bgtex, Float3x3 window2tex, Action backgroundColorFill = null, bool userenderbuffer = true)
		{
			if (!Renderer.GLES3) throw new NotImplementedException("only supported in es3 contexts");

			SharedSetup();

			if (fromProgram <= 0)
			{
				fromProgram = GLHelper.CreateProgram("fromTFB.vert", null, "fromTFB.frag", true,
					new string[] { "vWorldPosition", "vWorldNormal", "vColor", "vFaceID" },
					"#define EXTERNALTEXTURE\n",
					null);
			}

			EnsureRenderBuffer();

			SetupTarget(userenderbuffer, true, backgroundColorFill);

			SetupInputStage(RenderMode.Color, fromProgram);

			SetupOutputStage();

			// Positions were already moved to world space in ClipNode, so only view and projection
			// are applied.
			var mvp = rc.projection * rc.view;

			GL.UniformMatrix4(rc.wvpHandle, false, ref mvp);
			GL.UniformMatrix4(rc.wvHandle, false, ref rc.view);

			SetupPlanes(fromProgram, maskplanes.Take(4).ToList());

			Matrix3 b2t = window2tex.ToMatrix();
			GL.UniformMatrix3(GL.GetUniformLocation(fromProgram, "Screen2BG"), true, ref b2t);

			// The background texture goes on unit 1, and the sampler is pointed there.
			GL.Uniform1(GL.GetUniformLocation(fromProgram, "BGTex"), 1);
			GL.ActiveTexture(TextureUnit.Texture1);
			GL.BindTexture(((GLTexture)bgtex).Target, ((GLTexture)bgtex).Handle);

			var planeModeHandle = GL.GetUniformLocation(fromProgram, "PlaneMode");

			// Pass 0 draws opaque triangles without blending and fills depth. Pass 1 blends
			// transparent triangles with depth writes off. Pass 2 redraws the opaque buffer with
			// PlaneMode 1, still under the blend state set in pass 1.
			for (int i = 0; i < 3; i++)
			{
				GL.BindBuffer(BufferTarget.ArrayBuffer, (i == 1 ? feedbackBufferTransparent : feedbackBuffer));

				GL.EnableVertexAttribArray(0);
				GL.EnableVertexAttribArray(1);
				GL.EnableVertexAttribArray(2);
				GL.EnableVertexAttribArray(3);

				// The stride is 48 bytes: position at 0, normal at 12, color at 24 and the two id
				// floats at 40.
				GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, (3 + 3 + 4 + 2) * 4, 0 * 4);
				GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, (3 + 3 + 4 + 2) * 4, 3 * 4);
				GL.VertexAttribPointer(2, 4, VertexAttribPointerType.Float, false, (3 + 3 + 4 + 2) * 4, 6 * 4);
				GL.VertexAttribPointer(3, 2, VertexAttribPointerType.Float, false, (3 + 3 + 4 + 2) * 4, 10 * 4);

				if (i > 0)
				{
					GL.DepthMask(false);
					GL.Enable(EnableCap.Blend);
					GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
					GL.BlendEquation(BlendEquationMode.FuncAdd);
				}

				GL.Uniform1(planeModeHandle, i == 2 ? 1 : 0);

				GL.DrawArrays(BeginMode.Triangles, 0, i == 1 ? numTransparentTriangles * 3 : numTriangles * 3);
			}
			// Unbinds the background from unit 1 and leaves unit 0 active for later texture calls.
			GL.ActiveTexture(TextureUnit.Texture1);
			GL.BindTexture(TextureTarget.Texture2D, 0);

			GL.ActiveTexture(TextureUnit.Texture0);

			GL.DisableVertexAttribArray(2);
			GL.DisableVertexAttribArray(3);
			GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

			SharedCleanup();
		}

		/// <summary>
		/// Draws both stored buffers with the pick program along the ray from origin in direction
		/// dir. It then returns ReadPickBuffer's result and the hit position and normal.
		/// </summary>
		public int PickFromTFB(List<Float4> maskplanes, Float3 origin, Float3 dir, out Float3 hitpos, out Float3 hitnormal)
		{
			if (!Renderer.GLES3) throw new NotImplementedException("only supported in es3 contexts");

			SharedSetup();

			if (pickProgram <= 0)
			{
				pickProgram = GLHelper.CreateProgram("fromTFBPick.vert", null, "pick.frag", true,
						new string[] { "vWorldPosition", "vWorldNormal", "vFaceID" },
						null, null);
			}

			SetupInputStage(RenderMode.Pick, pickProgram);

			SetupOutputStage();

			SetupPlanes(pickProgram, maskplanes.Take(4).ToList());

			var view = SetupPickProjection(origin, dir, 0.5f, 1_000);

			// ReadPickBuffer receives the inverse pick view to map its results back.
			var invview = Double4x4.Invert(view);

			var mvp = rc.projection * rc.view;

			GL.UniformMatrix4(rc.wvpHandle, false, ref mvp);
			GL.UniformMatrix4(rc.wvHandle, false, ref rc.view);

			for (int i = 0; i < 2; i++)
			{
				GL.BindBuffer(BufferTarget.ArrayBuffer, i == 1 ? feedbackBufferTransparent : feedbackBuffer);

				GL.EnableVertexAttribArray(0);
				GL.EnableVertexAttribArray(1);
				GL.EnableVertexAttribArray(2);

				GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, (3 + 3 + 4 + 2) * 4, 0 * 4);
				GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, (3 + 3 + 4 + 2) * 4, 3 * 4);
				// Color is skipped here, so location 2 reads the face id floats at byte offset 40.
				GL.VertexAttribPointer(2, 2, VertexAttribPointerType.Float, false, (3 + 3 + 4 + 2) * 4, 10 * 4);

				GL.DrawArrays(BeginMode.Triangles, 0, i == 1 ? numTransparentTriangles * 3 : numTriangles * 3);
			}

			GL.DisableVertexAttribArray(3);
			GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

			int hit = ReadPickBuffer(invview, out hitpos, out hitnormal);

			SharedCleanup();

			return hit;
		}

	}
}
