/*
 * Draws a list of mesh nodes with OpenGL ES and reads the pixels back to find which mesh a ray
 * hits, where, and at what surface normal. Render draws frames in slices: it resumes from an
 * object index and uses occlusion queries and a polygon budget to decide when to stop. Pick,
 * MeasurePick and AxisMeasurePick draw encoded IDs, depths and normals into tiny offscreen
 * framebuffers, and the Read/Decode methods unpack those pixels. Every draw or pick pass opens
 * with SharedSetup and SetupInputStage and ends with SharedCleanup. These fill and read the shared
 * RenderContext rc, which holds matrices, uniform handles, the poly count and the framebuffer to
 * restore. The nested GPUBuffers class uploads node geometry on first draw and prunes it against a
 * memory budget.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using BimServer.Rendering;

using static Common.DependencyServices.DependencyServiceFactory;
using Common.BimEngine;
using Common.DependencyServices;
using Common.Droid.Controls;
using RalsaRo.Geometry3D;
using OpenTK;
using OpenTK.Graphics.ES20;
using GL = OpenTK.Graphics.ES20.GL;

namespace Common.Droid.GLRenderer
{
    /// <summary>
    /// Every public draw and pick method here issues GL calls directly, so it needs a current GL
    /// context; only DisposeGPUBuffers switches into one itself.
    /// </summary>
    public class SceneRenderer : ISceneRenderer
    {
        protected Renderer renderer;
        protected Camera camera;
        /// <summary>
        /// Pending per-ID mask from SetMask, uploaded into the mask texture by UpdateMask on the
        /// next pass; one uint becomes one RGBA texel.
        /// </summary>
        protected uint[] newmask;
        /// <summary>
        /// Set by SetMask and cleared by UpdateMask, so a mask is uploaded at most once per SetMask
        /// call.
        /// </summary>
        bool maskDirty = false;
        protected int maskHandle;
        /// <summary>
        /// The mask texture is always 4096 texels wide; only its height grows, to the next power of
        /// two of the row count needed.
        /// </summary>
        protected const int MASK_WIDTH = 4096;
        protected int maskHeight = 32;
        /// <summary>
        /// Program handles stay -1 until Init runs; Init treats renderProgram &gt;= 0 as "already
        /// initialised".
        /// </summary>
        int renderProgram = -1, renderProgramAO = -1, pickProgram = -1;
        int renderProgramClip = -1, renderProgramAOClip = -1, pickProgramClip = -1;
        int measureProgram = -1, measureProgramClip = -1;
        /// <summary>
        /// Picks the clip-enabled pick shader whenever a clip plane is active, so that uniforms set
        /// through this property reach the program SetupInputStage selected for Pick mode.
        /// </summary>
        private int PickProgram => clipPlane == Float4.Zero ? pickProgram : pickProgramClip;
        int fboHandle;
        /// <summary>
        /// Framebuffer for DrawSecondary; it shares its depth renderbuffer with the main render
        /// target, so secondary meshes are depth-tested against the scene.
        /// </summary>
        int secondaryFboHandle = -1;
        const int NUM_MEASURE_RAYS = 5;    // actual number of buffers is twice this
        private const float MEASUREPICK_NEAR = 0.0F;
        private const float MEASUREPICK_FAR = 10F;
        /// <summary>
        /// Color and depth renderbuffers in pairs (even index color, odd index depth): 2 * 5 + 2 =
        /// 12 handles, giving 6 pick framebuffers.
        /// </summary>
        readonly int[] pickBufferHandles = new int[2 * NUM_MEASURE_RAYS + 2];
        /// <summary>
        /// Index 0 serves Pick and MeasurePick; indices 1 to NUM_MEASURE_RAYS serve one
        /// AxisMeasurePick ray each.
        /// </summary>
        readonly int[] pickFboHandles = new int[NUM_MEASURE_RAYS + 1];
        bool texture3DSupport;
        bool appleclip = false;
        /// <summary>
        /// Occlusion culling with queries is only turned on when the renderer reports GLES3.
        /// </summary>
        readonly bool OcclusionEnabled = Renderer.GLES3;

        /// <summary>
        /// Pick targets are 3 pixels wide, so a row carries 12 bytes that DecodeMeasurePick splits
        /// into ID, depth and normal fields.
        /// </summary>
        const int MEASURE_BUFFER_WIDTH = 3;

        public void SetMeshLookup(MeshLookupGrid mlu)
        {
            meshlookup = mlu;
        }

        /// <summary>
        /// Float4.Zero means "no clip plane"; SetClipPlane stores Zero when disabled or when given
        /// NaN components.
        /// </summary>
        protected Float4 clipPlane;

        protected List<SlimNode> nodes = new List<SlimNode>();
        /// <summary>
        /// Transparent nodes are collected during the opaque pass and drawn last with blending; the
        /// list is cleared only when a frame starts with a clear.
        /// </summary>
        protected List<SlimNode> transparents = new List<SlimNode>();
        int boxProgram, boxWvpHandle, boxHandle;
        /// <summary>
        /// Per-frame occlusion statistics, reset in SetupTarget whenever a new frame is cleared.
        /// </summary>
        int _StatTests, _StatOccluded, _StatUnoccluded, _StatCulled;

        protected MeshLookupGrid meshlookup;

        // for click picking on a node (meshID)
        private Dictionary<int, SlimNode> NodesMap;
        /// <summary>
        /// World-to-SDF transform; SetupInputStage combines it with the inverse view matrix to give
        /// the shader a view-to-SDF matrix.
        /// </summary>
        private Double4x4 view2SDFTransform;
        private int sdfTextureHandle;

        /// <summary>
        /// Color target of the secondary framebuffer, recreated with the main target whenever the
        /// screen size changes.
        /// </summary>
        private GLTexture SecondaryTexture;

        /// <summary>
        /// Inverse view of the last MeasurePick, kept so ReadMeasurePick can turn the decoded
        /// view-space hit into world space.
        /// </summary>
        private Double4x4 invview;

        /// <summary>
        /// Inverse views of the last AxisMeasurePick, one per ray, in the same order as pick
        /// framebuffers 1, 2, 3 and so on.
        /// </summary>
        private List<Double4x4> pickInvViews = new List<Double4x4>();

        /// <summary>
        /// Occlusion queries in issue order; GetOcclusionNodes consumes them from the front and
        /// SetupTarget deletes leftovers on each cleared frame.
        /// </summary>
        private Queue<OcclusionQuery> OcclusionQueue = new Queue<OcclusionQuery>();

        public SceneRenderer(Renderer renderer, bool texture3dsupport = false)
        {
            texture3DSupport = texture3dsupport;
            this.renderer = renderer;
        }

        /// <summary>
        /// Releases the render target and queues deletion of the mask and SDF textures, the tracked
        /// depth renderbuffers, the pick renderbuffers and the main render program.
        /// </summary>
        public void Dispose()
        {
            RenderBuffer?.Dispose();
            GLDisposeQueue.DeleteTextures(new[] { maskHandle, sdfTextureHandle });
            GLDisposeQueue.DeleteRenderbuffers(renderBuffers);
            GLDisposeQueue.DeleteRenderbuffers(pickBufferHandles);
            GLHelper.DeleteProgram(renderProgram);
        }

        public Common.DependencyServices.Texture RenderBuffer { get; set; }

        public void Set(Camera ctrl)
        {
            this.camera = ctrl;
        }

        public void OnSleep()
        {
        }

        /// <summary>
        /// Frees the GPU geometry of all current nodes by pruning to a 0 KB budget, running on the
        /// GL thread when called from elsewhere.
        /// </summary>
        public void DisposeGPUBuffers()
        {
            // Captured so the deferred call prunes the list that was current at call time, even if
            // SetScene swaps it before the GL thread runs.
            var localnodes = nodes;
            if (Renderer.InGLContext)
            {
                GPUBuffers.PruneMemory(localnodes, 0);
            }
            else
            {
                renderer.RunInContext(() =>
                {
                    GPUBuffers.PruneMemory(localnodes, 0);
                });
            }
        }

        public List<SlimNode> Nodes
        {
            get => nodes;
            set => nodes = value;
        }

        /// <summary>
        /// Replaces the node list and rebuilds the MeshID lookup that AxisMeasurePick uses; a null
        /// list gives an empty map.
        /// </summary>
        public void SetScene(List<SlimNode> nodes)
        {
            this.Nodes = nodes;
            try
            {
                // ToDictionary throws on a duplicate MeshID; the map then stays null and
                // AxisMeasurePick falls back to scanning every node.
                NodesMap = nodes?
                        .ToDictionary(sn => sn.MeshID)
                    ?? new Dictionary<int, SlimNode>();
            }
            catch (Exception e)
            {
                NodesMap = null;
                Common.Utilities.CalbedexUtil.ReportError(e);
            }
        }

        /// <summary>
        /// Draws the last rendered frame as one full-screen quad covering clip space from -1 to 1
        /// with the whole texture.
        /// </summary>
        public void RenderQuad()
        {
            renderer.RenderQuads(new[]
            {
                new TexturedQuad()
                {
                    texture = RenderBuffer,
                    u1 = 0, u2 = 1, v1 = 0, v2 = 1,
                    x1 = -1, x2 = 1,
                    y1 = -1, y2 = 1
                }
            }
            );
        }

        /// <summary>
        /// Replaces the 3D distance-field texture; a null filename or no 3D texture support leaves
        /// the handle at 0, which turns the AO shaders off in SetupInputStage.
        /// </summary>
        public void SetSDFData(Double4x4 world2sdf, string filename)
        {
            if (this.sdfTextureHandle > 0)
            {
                GL.DeleteTexture(this.sdfTextureHandle);
            }
            this.sdfTextureHandle = 0;

            // The transform is stored only together with a texture load, so a handle above 0
            // always has a matching transform.
            if (texture3DSupport && filename != null)
            {
                view2SDFTransform = world2sdf;
                var info = DDSLoader.LoadDDS(filename);
                if (info == null && DDSLoader.error != null)
                    throw new Exception("Failed parsing SDF file: " + DDSLoader.error);
                // Only single-channel 8-bit volumes are uploaded; other formats leave the handle
                // at 0.
                if (info.Format == DDSLoader.TextureFormat.DXGI_FORMAT_R8_UNORM)
                {
                    renderer.RunInContext(() =>
                    {
                        this.sdfTextureHandle = GL.GenTexture();
                        var target = TextureTarget.Texture3D;

                        GL.BindTexture(target, this.sdfTextureHandle);
                        GL.TexParameter(target, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                        GL.TexParameter(target, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);

                        // Uploads the whole volume as a one-level luminance 3D texture with linear
                        // filtering, created inside the GL context.
                        GL.Oes.TexImage3D(All.Texture3DOes, 0, All.Luminance, info.Width, info.Height, info.Depth, 0, All.Luminance, All.UnsignedByte, info.Data);
                        GL.BindTexture(target, 0);
                    });
                }
            }
        }

        /// <summary>
        /// One-time GL setup: shader programs, the mask texture, the pick framebuffers and the box
        /// geometry for occlusion tests. It is called from SharedSetup, so every pass can rely on
        /// these handles.
        /// </summary>
        protected void Init()
        {
            // Init runs again only if renderProgram is still -1.
            if (renderProgram >= 0)
                return;
            // With GL_APPLE_clip_distance the clip variants clip in hardware; otherwise
            // SetupInputStage clips Color passes by bending the projection.
            appleclip = Renderer.Extensions.Contains("GL_APPLE_clip_distance");
            string clipDistanceExtensionString = appleclip ? "#extension GL_APPLE_clip_distance : enable\n" : "";

            renderProgram = GLHelper.CreateProgram("scenerender.vert", "scenerender.frag", true, new[] { "vPositionNormal", "vFaceID" });
            renderProgramClip = GLHelper.CreateProgram("scenerender.vert", "scenerender.frag", true, new[] { "vPositionNormal", "vFaceID" }, clipDistanceExtensionString + "#define CLIP\n");

            if (texture3DSupport)
            {
                bool targetGLES3 = false;
                renderProgramAO = targetGLES3 ? GLHelper.CreateProgram("scenerender_es3.vert", "scenerender_ao_es3.frag", true, new[] { "vPositionNormal", "vFaceID" }, "#version 300 es\n" + clipDistanceExtensionString)
                                         :  GLHelper.CreateProgram("scenerender.vert", "scenerender_ao.frag", true, new[] { "vPositionNormal", "vFaceID" }, "" );
                renderProgramAOClip = targetGLES3 ? GLHelper.CreateProgram("scenerender_es3.vert", "scenerender_ao_es3.frag", true, new[] { "vPositionNormal", "vFaceID" }, "#version 300 es\n" + clipDistanceExtensionString + "#define CLIP\n")
                                         :  GLHelper.CreateProgram("scenerender.vert", "scenerender_ao.frag", true, new[] { "vPositionNormal", "vFaceID" }, "#define CLIP\n" );
            }

            // Allocates the mask texture at 4096 x maskHeight with no data; UpdateMask fills and
            // resizes it later.
            GL.GenTextures(1, out maskHandle);
            GL.BindTexture(TextureTarget.Texture2D, maskHandle);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, MASK_WIDTH, maskHeight, 0, PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
            GL.BindTexture(TextureTarget.Texture2D, 0);

            // Each pair gets a 3x2 RGBA8 color buffer and a matching 16-bit depth buffer, so one
            // pick draw yields 2 rows of 3 pixels.
            GL.GenRenderbuffers(this.pickBufferHandles.Length, this.pickBufferHandles);
            for (int i = 0; i < this.pickBufferHandles.Length; i += 2)
            {
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, this.pickBufferHandles[i]);
                // 2b per pixel for depth, 4b per pixel color (1 int, no alpha blend), ...
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.Rgba8Oes, MEASURE_BUFFER_WIDTH, 2); // ... times 2 pixels per draw
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, this.pickBufferHandles[i + 1]);
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.DepthComponent16, MEASURE_BUFFER_WIDTH, 2);
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
            }
            GL.GenFramebuffers(this.pickFboHandles.Length, this.pickFboHandles);
            // i steps over the renderbuffer pairs, so i / 2 runs 0..5 and attaches pair i to
            // framebuffer i / 2.
            for (int i = 0; i < this.pickBufferHandles.Length; i += 2)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, this.pickFboHandles[i / 2]);
                GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferSlot.ColorAttachment0, RenderbufferTarget.Renderbuffer, this.pickBufferHandles[i]);
                GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferSlot.DepthAttachment, RenderbufferTarget.Renderbuffer, this.pickBufferHandles[i + 1]);
                FramebufferErrorCode error = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
                if (error != FramebufferErrorCode.FramebufferComplete)
                {
                    throw new Exception("PickBuffer1 status: " + error);
                }
            }

            // The pick and measure shaders share a vertex shader; the CLIP define builds the
            // variants used while a clip plane is active.
            pickProgram = GLHelper.CreateProgram("pick.vert", "pick.frag", isfilenames: true, new[] { "vPositionNormal", "vFaceID" });
            pickProgramClip = GLHelper.CreateProgram("pick.vert", "pick.frag", isfilenames: true, new[] { "vPositionNormal", "vFaceID" }, "#define CLIP\n");

            measureProgram = GLHelper.CreateProgram("pick.vert", "measure.frag",  isfilenames: true,  new[] { "vPositionNormal", "vFaceID" });
            measureProgramClip = GLHelper.CreateProgram("pick.vert", "measure.frag", isfilenames: true, new[] { "vPositionNormal", "vFaceID" }, "#define CLIP\n");

            // Minimal shader for the occlusion-test boxes; positions are multiplied as row
            // vectors, matching the transposed matrices passed in.
            string vs =
@"uniform highp mat4 WorldViewProjection;
attribute highp vec3 vPosition;
void main()
{
gl_Position = vec4(vPosition,1.0)*WorldViewProjection;
}
";
            string fs =
@"void main()
{
gl_FragColor =  vec4(vec3(1.0), 0.3);
}
";
            // Box color writes are masked off in SetBoxProgram, so the 0.3 alpha output has no
            // visible effect; only its depth result feeds the query.
            boxProgram = GLHelper.CreateProgram(vs, fs, false, null);
            boxWvpHandle = GL.GetUniformLocation(boxProgram, "WorldViewProjection");
            Mesh3D box = MeshUtils.CreateUnitBox();
            GL.GenBuffers(1,out boxHandle);
            GL.BindBuffer(BufferTarget.ArrayBuffer, boxHandle);
            // The buffer size assumes three floats per vertex: Vertices.Length * 3 * 4 bytes.
            GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(box.Vertices.Length * 3 * 4), box.Vertices, BufferUsage.StaticDraw);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        }

        private void CheckError()
        {
            ErrorCode error = GL.GetErrorCode();
        }

        /// <summary>
        /// Draws extra meshes into the secondary framebuffer, then blends that texture over
        /// whatever framebuffer was bound before the call.
        /// </summary>
        public void DrawSecondary(IEnumerable<Mesh3D> meshes)
        {
            SharedSetup();
            SetupInputStage(RenderMode.Color);
            // The secondary target shares the main depth buffer, so these meshes are hidden behind
            // scene geometry drawn earlier.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, secondaryFboHandle);
            GL.Viewport(0, 0, SecondaryTexture.Width, SecondaryTexture.Height);
            GL.ClearColor(0, 0, 0, 0);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            GL.Enable(EnableCap.DepthTest);
            GL.Enable(EnableCap.Blend);
            GL.Disable(EnableCap.CullFace);
            // Depth writes are off so the shared depth buffer keeps the scene depth for later
            // passes.
            GL.DepthMask(false);
            renderer.Render3DMeshes(meshes.ToArray(), rc.projection * rc.view);

            // SharedCleanup rebinds the saved screen framebuffer and resets the viewport, so the
            // quad below lands on the caller's target.
            SharedCleanup();

            GL.Enable(EnableCap.Blend);
            renderer.RenderQuads(new[]{new TexturedQuad()
            {
                texture = SecondaryTexture,
                u1 = 0, u2 = 1, v1 = 0, v2 = 1,
                x1 = -1, x2 = 1,
                y1 = -1, y2 = 1
            }});
            GL.Disable(EnableCap.Blend);
        }

        /// <summary>
        /// Creates an RGBA texture of the given size with nearest filtering and clamped edges,
        /// attaches it with a depth renderbuffer, and returns all three handles. Passing
        /// depthHandleToReuse shares an existing depth buffer instead of allocating one.
        /// </summary>
        private static (int fboHandle, int textureHandle, int depthHandle) CreateFrameBuffer(int width, int height, int? depthHandleToReuse = null)
        {
            GL.GenTextures(1, out int textureHandle);
            GL.BindTexture(TextureTarget.Texture2D, textureHandle);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            GL.BindTexture(TextureTarget.Texture2D, 0);

            int depthHandle;
            // A reused depth handle must already be sized width x height, or the completeness
            // check below throws.
            if (depthHandleToReuse != null)
                depthHandle = depthHandleToReuse.Value;
            else
            {
                GL.GenRenderbuffers(1, out depthHandle);
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, depthHandle);
               GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.DepthComponent16, width, height);

                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
            }

            GL.GenFramebuffers(1, out int fboHandle);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, fboHandle);

            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferSlot.DepthAttachment, RenderbufferTarget.Renderbuffer, depthHandle);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferSlot.ColorAttachment0, TextureTarget.Texture2D, textureHandle, 0);
            FramebufferErrorCode error = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
            if (error != FramebufferErrorCode.FramebufferComplete)
            {
                throw new Exception("RenderBuffer status: " + error);
            }

            return (fboHandle, textureHandle, depthHandle);
        }

        /// <summary>
        /// Keeps the offscreen targets matched to the screen. Returns true when the existing target
        /// can be reused, and false after rebuilding, which tells Render to restart the frame from
        /// object 0.
        /// </summary>
        protected bool EnsureRenderBuffer()
        {
            var width = (int)camera.ScreenResolution.X;
            var height = (int)camera.ScreenResolution.Y;
            // The texture handle is also checked with GL.IsTexture, so a target whose texture no
            // longer exists in GL is rebuilt even when the size matches.
            var wasTexture = RenderBuffer != null && ((GLTexture)RenderBuffer).Handle >= 0 && GL.IsTexture(((GLTexture)RenderBuffer).Handle);
            if (RenderBuffer != null
                && RenderBuffer.Width == width && RenderBuffer.Height == height &&
                wasTexture)
                return true;

            // Frees the previous framebuffers and the shared depth buffer tracked in these lists
            // before new ones are created.
            GL.DeleteRenderbuffers(renderBuffers.Count,renderBuffers.ToArray());
            GL.DeleteFramebuffers(frameBuffers.Count, frameBuffers.ToArray());

            renderBuffers.Clear();
            frameBuffers.Clear();

            RenderBuffer?.Dispose();
            SecondaryTexture?.Dispose();

            var (fboHandle, textureHandle, depthHandle) = CreateFrameBuffer(width, height);
            this.fboHandle = fboHandle;
            // The secondary target reuses the main depth buffer; only one depth handle is added to
            // renderBuffers, so it is deleted once.
            var (secondaryFboHandle, secondaryTexture, _) = CreateFrameBuffer(width, height, depthHandle);
            this.secondaryFboHandle = secondaryFboHandle;
            this.frameBuffers.Add(secondaryFboHandle);

            SecondaryTexture = new GLTexture(secondaryTexture, width, height, "Secondary", TextureTarget.Texture2D);
            RenderBuffer = new GLTexture(textureHandle, width, height, "scenerenderer target", TextureTarget.Texture2D);
            renderBuffers.Add(depthHandle);
            frameBuffers.Add(fboHandle);

            // False means new, empty buffers; Render then forces a clear.
            return false;
        }

        /// <summary>
        /// Common entry step for every pass: clears any pending IO error, records the bound
        /// framebuffer so SharedCleanup can restore it, makes sure Init ran, and uploads a pending
        /// mask.
        /// </summary>
        protected void SharedSetup()
        {
            this.ioexception = null;
            GL.GetInteger(GetPName.FramebufferBinding, out rc.screenFBO);
            Init();
            UpdateMask();
        }

        /// <summary>
        /// Loads the camera matrices into rc, picks the shader for the mode (unless forceprogram is
        /// positive), applies clipping, binds uniforms and textures, and builds the culling
        /// frustum. Every DrawNode call relies on the handles stored here.
        /// </summary>
        protected void SetupInputStage(RenderMode mode, int forceprogram = 0)
        {
            // program setup
            var modelviewmat = camera.GetViewMatrix().ToMatrix();
            // The projection aspect is screen width divided by height, e.g. 1920 / 1080 ≈ 1.78.
            var projectionMat = camera.GetProjectionMatrix(camera.ScreenResolution.X / camera.ScreenResolution.Y);
            var projectionmat = projectionMat.ToMatrix();
            rc.view = Matrix4.Transpose(modelviewmat);
            rc.projection = Matrix4.Transpose(projectionmat);
            rc.eyepos = camera.EyePos.ToFloat3();
            rc.polys = 0;
            rc.currentIDO = -1;
            int program = forceprogram;
            // A positive forceprogram bypasses the mode switch and both clip variants.
            if (forceprogram <= 0)
                switch (mode)
                {
                    case RenderMode.Color:
                        program = sdfTextureHandle > 0 ? renderProgramAO : renderProgram;
                        break;
                    case RenderMode.Pick:
                        program = pickProgram;
                        break;
                    case RenderMode.Measure:
                        program = this.measureProgram;
                        break;
                }
            // Clip variants are used for Pick mode or when the Apple extension exists; other modes
            // without the extension fall to the projection rewrite below.
            if (this.clipPlane != Float4.Zero && !float.IsNaN(this.clipPlane.W))
            {
                if (mode == RenderMode.Pick || appleclip)
                {
                    if (forceprogram <= 0)
                        switch (mode)
                        {
                            case RenderMode.Color:
                                program = sdfTextureHandle > 0 ? renderProgramAOClip : renderProgramClip;
                                break;
                            case RenderMode.Pick:
                                program = pickProgramClip;
                                break;
                            case RenderMode.Measure:
                                program = this.measureProgramClip;
                                break;
                        }
                    if (appleclip)
                    {
                        GL.Enable(All.ClipDistance0Apple);
                    }
                }
                else
                {
                    // Builds the clip plane in view space: the normal is rotated by the view
                    // matrix and W is shifted by the normal's dot product with the transformed
                    // origin.
                    var viewmat = camera.GetViewMatrix();
                    var viewclipplane = Vector3.TransformNormal(new Vector3(clipPlane.X, clipPlane.Y, clipPlane.Z), modelviewmat);
                    var newclipplane = new Vector4(viewclipplane, this.clipPlane.W - Vector3.Dot(viewclipplane, Vector3.TransformPosition(Vector3.Zero, modelviewmat)));

                    var invProjectionMat = projectionmat;
                    invProjectionMat.Invert();
                    // Replaces projection row 2 with a scaled copy of the view-space plane, so the
                    // depth test itself drops geometry on one side of the plane; the sign of W
                    // picks which formula is used.
                    if (newclipplane.W > 0)
                    {
                        var clipInNDC = new Vector4(-Math.Sign(newclipplane.X), -Math.Sign(newclipplane.Y), -1, 1);
                        var clipInVS = Vector4.Transform(clipInNDC, invProjectionMat);
                        // Scale factor is 0.5 / max(2, W); e.g. W = 4 gives 0.125, and any W up to
                        // 2 gives 0.25.
                        var modNZNear = 0.5f / Math.Max(2, newclipplane.W);
                        // The row is only replaced when the far corner chosen from the plane
                        // normal's signs lies on the negative side of the plane.
                        if (Vector3.Dot(clipInVS.Xyz, newclipplane.Xyz) < 0)
                            rc.projection.Row2 = (-modNZNear * newclipplane) + new Vector4(0, 0, rc.projection.Row3.Z, 0);
                    }
                    else
                    {
                        var clipInNDC = new Vector4(Math.Sign(newclipplane.X), Math.Sign(newclipplane.Y), 1, 1);
                        var clipInVS = Vector4.Transform(clipInNDC, invProjectionMat);
                        // The plane is scaled by 2 / max(1, dot(corner, plane)); e.g. a dot of 4
                        // gives 0.5 and any dot up to 1 gives 2.
                        var zNear = (2.0f / Math.Max(1.0f, Vector4.Dot(clipInVS, newclipplane)));
                        rc.projection.Row2 = Math.Abs(zNear) * newclipplane - (new Vector4(0, 0, rc.projection.Row3.Z, 0));
                    }
                }
            }
            else
            {
                if(this.appleclip)
                    GL.Disable(All.ClipDistance0Apple);
            }
            // The chosen program and the uniform handles below stay in rc until the next
            // SetupInputStage; DrawNode writes per-node values through them.
            GL.UseProgram(program);
            rc.program = program;
            rc.currentProgram = program;
            rc.wvpHandle = GL.GetUniformLocation(program, "WorldViewProjection");
            rc.wvHandle = GL.GetUniformLocation(program, "WorldView");
            rc.idoHandle = GL.GetUniformLocation(program, "IDOffset");
            rc.diffuseHandle = GL.GetUniformLocation(program, "Diffuse");


            // The AO shader receives the view-to-SDF matrix and the 3D texture on unit 1 only when
            // the program exposes View2SDF.
            if (mode == RenderMode.Color && sdfTextureHandle > 0)
            {
                int sdf = GL.GetUniformLocation(program, "View2SDF");
                if (sdf >= 0)
                {
                    // Inverse view times world-to-SDF maps view-space positions into SDF space,
                    // transposed into the row-vector layout used by the shaders.
                    var view2sdf = (Matrix4.Transpose((Double4x4.Invert(camera.GetViewMatrix()) * this.view2SDFTransform).ToMatrix()));
                    GL.UniformMatrix4(sdf, false, ref view2sdf);
                    GL.ActiveTexture(TextureUnit.Texture1);
                    GL.BindTexture(TextureTarget.Texture3D, this.sdfTextureHandle);
                    GL.Uniform1(GL.GetUniformLocation(program, "SDFMap"), 1);
                }
            }
            SetupClip(program, modelviewmat);
            // The ID mask texture goes on unit 0 together with its current height, so shaders can
            // address the power-of-two rows UpdateMask allocated.
            int idmap = GL.GetUniformLocation(program, "IDMap");
            int idmapheight = GL.GetUniformLocation(program, "IDMapHeight");
            if (idmap >= 0)
            {
                GL.ActiveTexture(TextureUnit.Texture0);
                GL.Uniform1(idmap, 0);
                GL.Uniform1(idmapheight, maskHeight);
                GL.BindTexture(TextureTarget.Texture2D, maskHandle);
            }

            // Attribute 0 takes the packed position and normal shorts and attribute 1 the
            // per-vertex IDs, as set up in DrawNode.
            GL.EnableVertexAttribArray(0);
            GL.EnableVertexAttribArray(1);

            // The culling frustum is built in double precision from the camera with a fixed +Y up
            // vector; Cull calls in the passes test against it.
            rc.frustum = new ViewFrustum();
            rc.frustum.SetFrustum(projectionMat);
            rc.frustum.SetView(camera.EyePos, camera.EyePos + camera.GetViewDirection(), new Double3(0, 1, 0));

            // Start time for DrawNode's 0.1 s upload cutoff.
            rc.StartTime = DateTime.Now;
        }

        /// <summary>
        /// Opaque drawing state: depth test with less-or-equal and writes on, no blending or
        /// stencil, back faces culled.
        /// </summary>
        protected void SetupOutputStage()
        {
            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.DepthMask(true);
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.StencilTest);
            GL.Enable(EnableCap.CullFace);
            GL.CullFace(CullFaceMode.Back);
        }

        /// <summary>
        /// Passes the clip plane to the shader in view space. The normal is renormalized after
        /// rotation and W is shifted by the view translation. With no clip plane a plane 100000
        /// units away along +Y is sent.
        /// </summary>
        private void SetupClip(int program, Matrix4 viewmat)
        {
            var cp = GL.GetUniformLocation(program, "ClipPlane");
            if (cp >= 0)
            {
                if (clipPlane != Float4.Zero)
                {
                    var viewNormal = Vector3.TransformNormal(new Vector3(clipPlane.X, clipPlane.Y, clipPlane.Z), viewmat);
                    viewNormal.Normalize();

                    GL.Uniform4(cp, new Vector4(viewNormal, clipPlane.W - Vector3.Dot(viewNormal, Vector3.TransformPosition(Vector3.Zero, viewmat))));
                }
                else
                {
                    // Clip shaders keep running without a clip plane; this far plane leaves nearly
                    // all geometry on the kept side.
                    GL.Uniform4(cp, new Vector4(0, 1, 0, 100000));
                }
            }
        }

        /// <summary>
        /// Restores GL state after a pass and returns to the framebuffer saved in SharedSetup. Any
        /// IOException caught during drawing is thrown here, after the state is reset.
        /// </summary>
        protected void SharedCleanup()
        {
            GL.DisableVertexAttribArray(0);
            GL.DisableVertexAttribArray(1);
            GL.Disable(EnableCap.CullFace);
            GL.Disable(EnableCap.Blend);
            GL.DepthMask(false);
            GL.ColorMask(true, true, true, true);
            GL.Disable(EnableCap.DepthTest);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);

            // Rebinding the recorded framebuffer matters for passes that switched to the render
            // target or a pick buffer.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, rc.screenFBO);
            if (RenderBuffer != null)
                GL.Viewport(0, 0, (int)camera.ScreenResolution.X, (int)camera.ScreenResolution.Y);
            // Deferred rethrow: DrawNode records IO errors so one unreadable node does not leave
            // GL bound to an offscreen target mid-pass.
            if (ioexception != null)
                throw ioexception;
        }

        /// <summary>
        /// Draws a node inside an occlusion query when occlusionTest is set; GetOcclusionNodes
        /// later uses the query to update OccludedLastFrame. The return value is the same abort
        /// flag as the plain overload.
        /// </summary>
        protected bool DrawNode(SlimNode sn, RenderMode mode, bool occlusionTest)
        {
            if (!occlusionTest)
                return DrawNode(sn, mode);

            var query = new OcclusionQuery()
            {
                SlimNode = sn,
                IsBoxQuery = false,
            };

            // Only the draw between BeginQuery and EndQuery is counted toward the query's
            // drawn-pixels result.
            query.BeginQuery();
            var abort = this.DrawNode(sn, mode);
            query.EndQuery();

            this.OcclusionQueue.Enqueue(query);

            return abort;
        }

        /// <summary>
        /// Uploads the node's buffers if needed, sets its matrices, ID offset and color, and issues
        /// the draw. Returns true when rc.polys reaches rc.maxpolys or when an upload happens more
        /// than 0.1 s after SetupInputStage, which tells Render to stop this slice.
        /// </summary>
        protected bool DrawNode(SlimNode sn, RenderMode mode)
        {
            // A preceding DrawBox leaves the box program bound with writes off; switching back
            // restores the scene program, its color and depth writes, and attribute 1.
            if (rc.currentProgram != rc.program)
            {
                // if we also have a box on, e.g. for slim nodes, restore its gl state
                rc.currentProgram = SetBoxProgram(false);
            }

            bool timeout = false;
            try
            {
                // Ensure returns true only when it had to upload, so the time check only cuts a
                // slice short when new geometry is being loaded.
                bool newbuffers = GPUBuffers.Ensure(sn, this.nodes);
                if (newbuffers)
                {
                    var dt = DateTime.Now - rc.StartTime;
                    if (dt.TotalSeconds > 0.1)
                        timeout = true;
                }
                GPUBuffers buf = (GPUBuffers)sn.GPUBuffers;
                // World-view and world-view-projection are built per node from the transposed
                // world matrix, in the row-vector order the shaders use.
                var worldview = rc.view * Matrix4.Transpose(sn.World.ToMatrix());
                var worldviewproj = rc.projection * worldview;
                // The IDOffset uniform is only updated when it changes; SetupInputStage resets
                // currentIDO to -1 so the first node of a pass always sets it.
                if (rc.currentIDO != sn.IDOffset)
                {
                    rc.currentIDO = sn.IDOffset;
                    GL.Uniform1(rc.idoHandle, sn.IDOffset);
                }
                GL.UniformMatrix4(rc.wvpHandle, false, ref worldviewproj);
                GL.UniformMatrix4(rc.wvHandle, false, ref worldview);
                if (mode == RenderMode.Color)
                {
                    // Alpha is capped at 0.99, so even a fully opaque transparent-listed node
                    // never sends 1.0 to the shader.
                    GL.Uniform4(rc.diffuseHandle, new Vector4(sn.Color.X, sn.Color.Y, sn.Color.Z, Math.Min(0.99f, sn.Alpha)));
                }
                GL.BindBuffer(BufferTarget.ArrayBuffer, buf.buffers[0]);
                // Attribute 0 reads four normalized signed shorts per vertex.
                GL.VertexAttribPointer(0, 4, VertexAttribPointerType.Short, true, 0, IntPtr.Zero);
                GL.BindBuffer(BufferTarget.ArrayBuffer, buf.buffers[1]);
                // Attribute 1 reads two unsigned shorts per vertex without normalization.
                GL.VertexAttribPointer(1, 2, VertexAttribPointerType.UnsignedShort, false, 0, IntPtr.Zero);
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, buf.buffers[2]);
                // Without VisibleIndexRanges the whole index buffer is drawn; otherwise only the
                // listed sub-ranges are.
                if(sn.VisibleIndexRanges == null)
                {
                    GL.DrawElements(BeginMode.Triangles, sn.IndexBuffer.Count, DrawElementsType.UnsignedShort, IntPtr.Zero);
                }
                else
                {
                    // Ranges come as start/end index pairs; the offset is start * 2 bytes for
                    // 16-bit indices. E.g. {10, 40} draws 30 indices starting at byte offset 20.
                    // An odd trailing entry is ignored.
                    for (int i = 0; i < sn.VisibleIndexRanges.Length - 1; i+=2)
                    {
                        GL.DrawElements(BeginMode.Triangles, sn.VisibleIndexRanges[i + 1] - sn.VisibleIndexRanges[i], DrawElementsType.UnsignedShort, new IntPtr(sn.VisibleIndexRanges[i] * 2));
                    }
                }
                
            }
            catch (IOException e)
            {
                // The error is stored and thrown later by SharedCleanup; the node's polygons are
                // still counted below.
                this.ioexception = e;
            }
            // Polygons are counted from the full index buffer, even when only some index ranges
            // were drawn.
            rc.polys += sn.IndexBuffer.Count/3;
            return rc.polys >= rc.maxpolys || timeout;
        }

        /// <summary>
        /// GL handles owned by the current render targets, deleted and rebuilt together in
        /// EnsureRenderBuffer.
        /// </summary>
        List<int> renderBuffers = new List<int>();
        List<int> frameBuffers = new List<int>();

        /// <summary>
        /// Binds the main render target when asked and, when clear is set, starts a new frame:
        /// fills the background, clears depth, and resets the per-frame queues and statistics.
        /// </summary>
        protected void SetupTarget(bool userenderbuffer, bool clear, Action backgroundColorFill = null)
        {
            if (userenderbuffer)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, fboHandle);
                GL.Viewport(0, 0, RenderBuffer.Width, RenderBuffer.Height);
                FramebufferErrorCode error = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
            }
            if (clear)
            {
                GL.ClearDepth(1);
                if (backgroundColorFill != null)
                {
                    // The background callback draws with depth test, depth writes, blending and
                    // culling off; depth is then reenabled and cleared so the scene draws over it.
                    GL.Disable(EnableCap.DepthTest);
                    GL.DepthMask(false);
                    GL.Disable(EnableCap.Blend);
                    GL.Disable(EnableCap.CullFace);
                    backgroundColorFill();
                    GL.DepthMask(true);
                    GL.Clear(ClearBufferMask.DepthBufferBit);
                }
                else
                {
                    GL.DepthMask(true);
                    // Without a background callback the target is cleared to a fixed light
                    // blue-grey.
                    GL.ClearColor(0.7f, 0.7f, 0.8f, 1);
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                }

                // Queries left from an unfinished earlier frame are deleted, not read, when a new
                // frame starts.
                while(this.OcclusionQueue.TryDequeue(out var query))
                        query.Delete();

                this.transparents.Clear();

                // Marks the start of a frame for GPUBuffers, which pruning uses through its
                // FirstInFrame flag.
                GPUBuffers.NewFrame();
                _StatOccluded = _StatUnoccluded = _StatCulled = _StatTests = 0;
                _StartTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Consumes finished occlusion queries in FIFO order and updates each node's
        /// OccludedLastFrame. It yields only box-query nodes that turned out visible, which Render
        /// must now draw for real. With sync false it stops at the first query that has no result
        /// yet; with sync true it reads every queued query without checking HasResult.
        /// </summary>
        private IEnumerator<SlimNode> GetOcclusionNodes(bool sync)
        {
            OcclusionQuery query;
            while(this.OcclusionQueue.TryPeek(out query))
            {
                // Queries finish in issue order, so stopping at the first pending one keeps the
                // queue ordered.
                if (!sync && !query.HasResult())
                    break;
                this._StatTests++;
                this.OcclusionQueue.Dequeue();
                
                var node = query.SlimNode;
                // A node counts as occluded when its query drew no pixels; this affects the next
                // frame and MeasurePick.
                node.OccludedLastFrame = !query.DrewPixels();
                
                if(!node.OccludedLastFrame)
                {
                    // Results of real draws only update the flag; a visible box means the node was
                    // skipped this frame and must still be drawn.
                    if (query.IsBoxQuery)
                        yield return node;
                }
            }
        }

        DateTime _StartTime = DateTime.Now;

        /// <summary>
        /// Draws one slice of a frame, resuming at firstObject. Returns -1 when the frame is
        /// complete, or the index to pass next time when the polygon budget, the upload timeout or
        /// the first cleared slice stopped it. Indices from nodes.Count upward address the
        /// transparents list. A call with firstObject 0, or one that had to rebuild the target,
        /// clears and starts a new frame.
        /// </summary>
        public int Render(int firstObject, int maxpolys, Action backgroundColorFill)
        {
            rc.maxpolys = maxpolys;
            SharedSetup();
            // A rebuilt target holds no image, so the frame restarts from the first object.
            if(!EnsureRenderBuffer())
                firstObject = 0;
            // Only a slice that starts at 0 clears; later slices draw on top of what earlier
            // slices left.
            bool clear = firstObject == 0;
            SetupTarget(true, clear, backgroundColorFill);
            SetupInputStage(RenderMode.Color);
            SetupOutputStage();
            bool abort = false;
            // With no node list the pass exits before SharedCleanup, leaving the render target
            // bound.
            if (nodes == null)
                return -1;

            int drawnCount = 0;
            // Non-blocking reader; finished box queries are drawn as soon as their results arrive,
            // between regular nodes.
            var query = GetOcclusionNodes(false);
            while (firstObject < nodes.Count && !abort)
            {
                SlimNode leaf;
                // Visible occlusion-test nodes take priority over the next node in list order.
                if (query.MoveNext())
                {
                    // take the next node to test for occlusion
                    leaf = query.Current;
                }
                else
                {
                    // draw the next node
                    leaf = nodes[firstObject++];
                }

                // Nodes outside the frustum or clipped away are marked occluded, so they start
                // with a box test when they come back into view.
                if (leaf.Cull(rc.frustum, clipPlane, true))
                {
                    _StatCulled++;
                    leaf.OccludedLastFrame = true;
                }
                else
                {
                    // A node with no box cannot be box-tested, and a node whose box contains the
                    // eye would have its box faces culled, so both are treated as visible.
                    if (leaf.WorldBoundingBox == null || (leaf.OccludedLastFrame && leaf.WorldBoundingBox.Contains(this.camera.EyePos.ToFloat3())))
                        leaf.OccludedLastFrame = false;

                    // Nodes hidden last frame get only a depth-tested box here; the real mesh is
                    // drawn later if the box query shows pixels.
                    if (leaf.OccludedLastFrame && OcclusionEnabled && !leaf.IsTransparent)
                    {
                        this.DrawBox(leaf);
                        // The box costs budget in proportion to its apparent size: min(1, radius /
                        // distance) * 5000. E.g. radius 2 at distance 10 adds 1000 polygons; at
                        // distance 2 or less it adds the full 5000.
                        rc.polys += (int)(Math.Min(1, leaf.WorldBoundingSphere.Radius / (rc.eyepos - leaf.WorldBoundingSphere.Center).Length()) * 5000);
                    }
                    else if (leaf.IsTransparent)
                    {
                        // Transparent nodes are deferred so they blend over the finished opaque
                        // image.
                        this.transparents.Add(leaf);
                    }
                    else
                    {
                        drawnCount++;

                        // we absolutely need to call this in clip mode
                        if (clipPlane != Float4.Zero && leaf.TouchesClipPlane)
                            GL.Disable(EnableCap.CullFace);
                        else
                            GL.Enable(EnableCap.CullFace);

                        // Culling is off for nodes cut by the clip plane, so their inner faces
                        // show through the cut.
                        abort = DrawNode(leaf, RenderMode.Color, OcclusionEnabled);
                    }

                    // After more than 25 real draws, a new non-blocking reader is created on every
                    // pass through the loop, so finished queries are picked up sooner.
                    if (drawnCount > 25)
                        query = GetOcclusionNodes(false);
                }
            }

            // The first, clearing slice always returns early with firstObject, so query results
            // and transparents are handled in later slices.
            if (clear) 
                abort = true;

            // Read the query results
            query = GetOcclusionNodes(true);
            // Blocking pass: all remaining queries are read and any boxes that proved visible are
            // drawn now.
            while (!abort && query.MoveNext())
            {
                var node = query.Current;
                if (node.IsTransparent)
                    this.transparents.Add(node);
                else
                    abort = DrawNode(node, RenderMode.Color);
            }

            // Transparents are drawn only once every opaque node has been handled, with depth
            // writes off and standard alpha blending.
            if (!abort && firstObject >= nodes.Count)
            {
                GL.DepthMask(false);
                GL.Enable(EnableCap.Blend);
                GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                GL.BlendEquation(BlendEquationMode.FuncAdd);
                // firstObject keeps counting past nodes.Count, so an aborted transparent pass
                // resumes at the right transparent entry.
                while (firstObject < nodes.Count + transparents.Count && !abort)
                {
                    var leaf = transparents[(firstObject++) - nodes.Count];
                    abort = this.DrawNode(leaf, RenderMode.Color, false);
                }

                // Read the query results
                query = GetOcclusionNodes(true);
                while (!abort && query.MoveNext()) ;
            }

            // Unbinds the mask texture and, if the AO path was used, the 3D texture on unit 1,
            // leaving unit 0 active.
            GL.BindTexture(TextureTarget.Texture2D, 0);
            if (this.sdfTextureHandle > 0)
            {
                GL.ActiveTexture(TextureUnit.Texture1);
                GL.BindTexture(TextureTarget.Texture3D, 0);
                GL.ActiveTexture(TextureUnit.Texture0);
            }
            SharedCleanup();
            // -1 tells the caller the frame is finished; any other value is the resume index.
            if (!abort)
            {
                return -1;
            }
            return firstObject;
        }

        /// <summary>
        /// Switches between the box program and the scene program. Box mode turns off color and
        /// depth writes and vertex attribute 1, because the box shader only reads positions; scene
        /// mode turns them back on. The returned program is what the caller stores in
        /// rc.currentProgram.
        /// </summary>
        private int SetBoxProgram(bool enable)
        {
            var program = enable ? boxProgram : rc.program;
            GL.UseProgram(program);

            // With writes masked off, boxes only feed their occlusion query and never change the
            // image or the depth buffer.
            GL.ColorMask(!enable, !enable, !enable, !enable);
            GL.DepthMask(!enable);

            if (enable)
                GL.DisableVertexAttribArray(1);
            else
                GL.EnableVertexAttribArray(1);

            return program;
        }

        /// <summary>
        /// Draws the node's world bounding box inside an occlusion query to test whether any of it
        /// would pass the depth test; the query is queued as a box query for GetOcclusionNodes.
        /// </summary>
        private void DrawBox(SlimNode sn)
        {
            if (rc.currentProgram != boxProgram)
            {
                rc.currentProgram = SetBoxProgram(true);
            }

            var box = new AABB(sn.WorldBoundingBox.Min.ToDouble3(), sn.WorldBoundingBox.Max.ToDouble3());
            // The unit box is scaled to the AABB size and moved to its center, e.g. min (0,0,0)
            // and max (2,4,6) give scale (2,4,6) and translation (1,2,3).
            var boxMatrix = Double4x4.CreateScaling(box.Size) * Double4x4.CreateTranslation(box.Center);

            var worldview = rc.view * Matrix4.Transpose(boxMatrix.ToMatrix());
            var worldviewproj = rc.projection * worldview;

            var query = new OcclusionQuery()
            {
                SlimNode = sn,
                IsBoxQuery = true,
            };

            query.BeginQuery();
            GL.UniformMatrix4(boxWvpHandle, false, ref worldviewproj);
            GL.BindBuffer(BufferTarget.ArrayBuffer, boxHandle);
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 0, 0);
            // 36 vertices make the box's 12 triangles.
            GL.DrawArrays(BeginMode.Triangles, 0, 36);
            query.EndQuery();

            this.OcclusionQueue.Enqueue(query);
        }

        /// <summary>
        /// Stores a new ID mask for the next pass; the texture is only updated inside SharedSetup,
        /// on the GL thread.
        /// </summary>
        public void SetMask(uint[] mask)
        {
            newmask = mask;
            maskDirty = true;
        }

        /// <summary>
        /// A NaN in X or W, or enabled == false, disables clipping by storing Float4.Zero.
        /// </summary>
        public void SetClipPlane(Float4 normald, bool enabled)
        {
            clipPlane = enabled && !float.IsNaN(normald.X)  && !float.IsNaN(normald.W) ? normald : Float4.Zero;
        }

        /// <summary>
        /// Uploads a pending mask into the mask texture, growing the texture height when needed,
        /// and applies the same mask to the nodes.
        /// </summary>
        private void UpdateMask()
        {
            if (maskDirty)
            {
                GL.BindTexture(TextureTarget.Texture2D, maskHandle);
                // Rows needed = mask length / 4096, rounded down. E.g. 163840 entries give 40
                // rows, doubled up to 64; above the current height of 32 the texture is
                // reallocated at 4096x64. Entries past the last full row are not uploaded.
                int lines = newmask.Length / MASK_WIDTH;
                int req = 1;
                while (req < lines)
                    req <<= 1;
                if (req > maskHeight)
                {
                    maskHeight = req;

                    GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, MASK_WIDTH, maskHeight, 0, PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
                }
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
                // Only the used rows are overwritten; rows above them keep their older contents.
                GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, MASK_WIDTH, lines, PixelFormat.Rgba, PixelType.UnsignedByte, newmask);
                GL.BindTexture(TextureTarget.Texture2D, 0);
                // Node-side mask state is updated in the same step, so the texture and the nodes
                // change together.
                SlimNode.UpdateMask(nodes, newmask);
                maskDirty = false;
                // The mask array is dropped after upload unless the instance is exactly of type
                // SceneRendererARDyn, which keeps it.
                if (GetType() != typeof(SceneRendererARDyn))
                    newmask = null; // free memory
            }
        }

        /// <summary>
        /// Builds an orthographic projection for row vectors, with the translation in the fourth
        /// row. E.g. for the measure rays, left/right ±0.00075 give x ≈ 1333.3, bottom/top ±0.015
        /// give y ≈ 66.7, and near 0 with far 10 give z = -0.2 and tz = -1.
        /// </summary>
        public static Double4x4 Orthographic(double left, double right, double bottom,
            double top, double near, double far)
        {
            var result = Double4x4.Zero;
            var x = 2.0 / (right - left);
            var y = 2.0 / (top - bottom);
            var z = -2.0 / (far - near);
            var tx = -(right + left) / (right - left);
            var ty = -(top + bottom) / (top - bottom);
            var tz = -(far + near) / (far - near);

            result.M11 = x;
            result.M12 = 0;
            result.M13 = 0;
            result.M14 = 0;

            result.M21 = 0;
            result.M22 = y;
            result.M23 = 0;
            result.M24 = 0;

            result.M31 = 0;
            result.M32 = 0;
            result.M33 = z;
            result.M34 = 0;

            result.M41 = tx;
            result.M42 = ty;
            result.M43 = tz;
            result.M44 = 1.0f;

            return result;
        }

        /// <summary>
        /// Clears pick framebuffer 0 to zero color and full depth; a pixel nobody drew on then
        /// decodes to ID 0.
        /// </summary>
        protected void SetupPickBuffer()
        {
            GL.ClearColor(0, 0, 0, 0);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, this.pickFboHandles[0]);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        }

        /// <summary>
        /// Sets rc to a very narrow orthographic view along dir with the given up vector, reaching
        /// 10 units, so a 3x2 target covers only a thin beam around the ray. Returns the view
        /// matrix for turning hits back into world space.
        /// </summary>
        protected Double4x4 SetupPickProjectionOrth(Float3 origin, Float3 dir, Float3 up)
        {
            var projection = SceneRenderer.Orthographic(
                left: -0.00075,
                right: 0.00075,
                bottom: -0.015,
                top: 0.015,
                near: 0,
                far: 10);

            var view = Viewing.LookAt(origin.ToDouble3(), (origin + dir).ToDouble3(), up.ToDouble3());
            this.rc.projection = Matrix4.Transpose(projection.ToMatrix());
            this.rc.view = Matrix4.Transpose(view.ToMatrix());
            this.rc.frustum.SetFrustum(-0.0075, 0.0075, -0.015, 0.015, 0, 10, true);
            this.rc.frustum.SetView(origin.ToDouble3(), (origin + dir).ToDouble3(), up.ToDouble3());
            return view;
        }

        /// <summary>
        /// Sets rc to a perspective view looking along dir, with +Y up, fixed field-of-view
        /// arguments and the given near and far; returns the view matrix.
        /// </summary>
        protected Double4x4 SetupPickProjection(Float3 origin, Float3 dir, float near = 0.5F, float far = 1000)
        {
            var projection = Viewing.ProjectionFOV(1, 1000, near, far);
            var view = Viewing.LookAt(origin.ToDouble3(), (origin + dir).ToDouble3());
            this.rc.projection = Matrix4.Transpose(projection.ToMatrix());
            this.rc.view = Matrix4.Transpose(view.ToMatrix());
            this.rc.frustum.SetFrustum(projection);
            this.rc.frustum.SetView(origin.ToDouble3(), (origin + dir).ToDouble3(), new Double3(0, 1, 0));
            return view;
        }

        /// <summary>
        /// Decodes the 2x1 pick result: bytes 0-2 are the ID, bytes 3-4 the view-space normal and
        /// bytes 5-7 the depth. The hit is mapped back to world space with invview, and nearly
        /// vertical or nearly horizontal normals are snapped to exact axes.
        /// </summary>
        protected int ReadPickBuffer(Double4x4 invview, out Float3 hitpos, out Float3 hitnormal)
        {
            var pixel = new byte[8];
            GL.ReadPixels(0, 0, 2, 1, PixelFormat.Rgba, PixelType.UnsignedByte, pixel);
            // The ID is little-endian over three bytes, e.g. bytes 1, 2, 0 give 1 + 512 = 513; 0
            // means no surface was hit.
            int ID = pixel[0] + (pixel[1] << 8) + (pixel[2] << 16);
            // Each normal byte maps linearly onto [-1, 1): 0 gives -1, 128 gives 0 and 192 gives
            // 0.5; z is then rebuilt as sqrt(1 - x² - y²), always toward the viewer.
            var x = (pixel[3] / 128f - 1);
            var y = (pixel[4] / 128f - 1);
            var normalVS = new Double3(x, y, Math.Sqrt(1 - Math.Min(1, x * x + y * y)));
            // Depth is a 24-bit fraction scaled by 8 and negated because the camera looks down -Z,
            // e.g. bytes 0, 255, 0 give -(256 * 8) = -2048.
            var distVS = -(pixel[5] / 255f * 0x10000 + pixel[6] / 255f * 0x100 + pixel[7] / 255f) * 8;
            // The hit lies straight down the view axis at that depth, since the pick camera's
            // center pixel sits on the ray.
            hitpos = invview.TransformCoordinate(new Double3(0, 0, distVS)).ToFloat3();
            hitnormal = Double3.Normalize(invview.TransformCoordinate(normalVS) - invview.TransformCoordinate(Double3.Zero)).ToFloat3();
            // E.g. a normal Y of 0.999 becomes exactly (0, 1, 0), and a Y of 0.001 is zeroed and
            // X/Z renormalized.
            if (Math.Abs(hitnormal.Y) > 0.998f) // try to compensate for inaccuary; 0.99 was too low
                hitnormal = new Float3(0, Math.Sign(hitnormal.Y), 0);
            if (Math.Abs(hitnormal.Y) < 0.002f)
                hitnormal = Float3.Normalize(new Float3(hitnormal.X, 0, hitnormal.Z));
            return ID;
        }

        /// <summary>
        /// Casts a single ray: draws candidate nodes into the 2x1 pick target with the pick shader
        /// and returns the decoded ID (0 when nothing was hit) with world-space hit position and
        /// normal.
        /// </summary>
        public int Pick(Float3 origin, Float3 dir, out  Float3 hitpos, out  Float3 hitnormal)
        {
            SharedSetup();
            SetupInputStage(RenderMode.Pick);
            SetupOutputStage();
            var view = this.SetupPickProjection(origin: origin, dir: dir);
            this.SetupPickBuffer();
            // The viewport must match the 2 pixels ReadPickBuffer reads.
            GL.Viewport(0, 0, 2, 1);
            var invview = Double4x4.Invert(view);
            this.SetupClip(PickProgram, view.ToMatrix());

            // The mesh grid narrows the draw to meshes along the ray within 1000 units; without a
            // grid every node is tested against the frustum.
            var pickNodes = meshlookup?.RayTraverse(origin.ToDouble3(), dir.ToDouble3(), 1000);
            foreach (var n in this.nodes)
            {
                if (pickNodes == null || pickNodes.Contains(n.MeshID))
                {
                    if (!n.Cull(rc.frustum, clipPlane, true))
                        this.DrawNode(n, RenderMode.Pick);
                }
            }

            // The readback must come before SharedCleanup, which rebinds the screen framebuffer.
            var id = this.ReadPickBuffer(invview, out hitpos, out hitnormal);
            
            this.SharedCleanup();
            return id;
        }
        
        /// <summary>
        /// Decodes one 3-pixel row of measure output into a hit. Returns null when the ID is 0.
        /// Bytes 8-9 and 10-11 hold the normal X and Y and bytes 5-7 the depth as a fraction of
        /// far; the result goes to world space through invview.
        /// </summary>
        private PickInfo DecodeMeasurePick(byte[] color, Double4x4 invview, float far)
        {
            int ID = color[0] + (color[1] << 8) + (color[2] << 16);
            if (ID == 0)
                return null;
            // The first component is 0, so each normal axis uses two bytes: the second byte is the
            // coarse part, weighted 1, and the first the fine part, weighted 1/255.
            var uxvx = new Float3(0, color[8], (float)color[9]) * (1 / 255f);
            var uyvy = new Float3(0, color[10], (float)color[11]) * (1 / 255f);
            // The unpacked value in [0, 1] is mapped to [-1, 1]; e.g. coarse byte 128 and fine
            // byte 0 give 0.502 and so about 0.004.
            var ux = (UnpackToFloat(uxvx) - 0.5) * 2;
            var uy = (UnpackToFloat(uyvy) - 0.5) * 2;
            var uzvzvz = new Float3(color[5], color[6], color[7]) * (1 / 255f);
            // Depth is a fraction of far with the last byte as the coarse part; e.g. bytes 0, 0,
            // 255 give 1 * far, placing the hit at -far in view space.
            var distVS = -UnpackToFloat(uzvzvz, far);
            // As in ReadPickBuffer, z is rebuilt so the view-space normal always faces the camera.
            var normalVS = new Double3(ux, uy, Math.Sqrt(1 - Math.Min(1, ux * ux + uy * uy)));

            var hitpos = invview.TransformCoordinate(new Double3(0, 0, distVS)).ToFloat3();
            var hitnormal = Double3.Normalize(invview.TransformCoordinate(normalVS) - invview.TransformCoordinate(Double3.Zero)).ToFloat3();

            return new PickInfo { ID = ID, Normal = hitnormal, Position = hitpos };
        }

        /// <summary>
        /// Reads the 3x2 result of each pick framebuffer, starting at frameBufferIdOffset. Each
        /// framebuffer adds two entries: the first row decodes as the main hit and the second row
        /// as the other hit, and either may be null. Ends with the screen framebuffer bound again.
        /// </summary>
        List<PickInfo> GetPicks(List<Double4x4> pickInvViews, float far, int frameBufferIdOffset)
        {
            var picks = new List<PickInfo>();
            var pixel = new byte[24];

            for (int i = 0; i < pickInvViews.Count; i++)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, this.pickFboHandles[i + frameBufferIdOffset]);
                // 3 x 2 RGBA pixels give 24 bytes: bytes 0-11 are row 0 and 12-23 are row 1.
                GL.ReadPixels(0, 0, 3, 2, PixelFormat.Rgba, PixelType.UnsignedByte, pixel);

                var pixelFirst = new byte[12];
                var pixelSecond = new byte[12];
                Array.Copy(pixel, 0, pixelFirst, 0, 12);
                Array.Copy(pixel, 12, pixelSecond, 0, 12);

                var thisPick = this.DecodeMeasurePick(pixelFirst, pickInvViews[i], far);
                var otherPick = this.DecodeMeasurePick(pixelSecond, pickInvViews[i], far);

                picks.Add(thisPick);
                picks.Add(otherPick);
            }
            
            // Restores the framebuffer saved in SharedSetup, since this readback runs after the
            // pick pass has already cleaned up.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, rc.screenFBO); // front
            return picks;
        }

        /// <summary>
        /// Weighted sum of three [0, 1] components with weights 1/65025, 1/255 and 1, so the third
        /// component is the most significant.
        /// </summary>
        static float UnpackToFloat(Float3 value)
        {
            var unpackValues = new Float3(1 / 65025f, 1 / 255f, 1f);
            return value.Dot(unpackValues);
        }

        /// <summary>
        /// Scales the unpacked fraction to the range 0..max, e.g. 0.5 with max 10 gives 5.
        /// </summary>
        static float UnpackToFloat(Float3 value, float max)
        {
            return UnpackToFloat(value) * max;
        }

        /// <summary>
        /// Draws up to NUM_MEASURE_RAYS orthographic measure rays, each into its own pick
        /// framebuffer starting at index 1, so results stay on the GPU until ReadAxisMeasurePicks
        /// reads them. Each ray only considers geometry within MEASUREPICK_FAR of its origin.
        /// </summary>
        public void AxisMeasurePick(List<(Float3 origin, Float3 dir, Float3 up)> pickDefinitions)
        {
            // Each ray needs its own framebuffer and only NUM_MEASURE_RAYS of them exist after
            // index 0, so extra rays are rejected before any GL state changes.
            if (pickDefinitions.Count > NUM_MEASURE_RAYS)
            {
                throw new ArgumentException($"Too many pickdefinitions. Currently only {NUM_MEASURE_RAYS} directions are supported. If you need more, increase the value of {nameof(NUM_MEASURE_RAYS)}");
            }

            this.SetupPick();
            GL.ClearColor(0, 0, 0, 0);
            // Framebuffer 0 belongs to Pick and MeasurePick, so axis rays use 1 to
            // NUM_MEASURE_RAYS.
            var u = 1;
            this.pickInvViews.Clear();
            GL.Viewport(0, 0, MEASURE_BUFFER_WIDTH, 2);
            // FAR is set once for all rays; DecodeMeasurePick scales depth by the same constant.
            GL.Uniform1(GL.GetUniformLocation(this.PickProgram, "FAR"), MEASUREPICK_FAR);
            foreach (var pickDefinition in pickDefinitions)
            {
                var origin = pickDefinition.origin;
                var dir = pickDefinition.dir;
                var up = pickDefinition.up;

                // up is passed negated to LookAt.
                var view = this.SetupPickProjectionOrth(origin: origin, dir: dir, up: -up);
                var invview = Double4x4.Invert(view);

                // Each ray gets its own cleared buffer, so results from earlier rays are not
                // overwritten.
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, this.pickFboHandles[u]);
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

                this.pickInvViews.Add(invview);

                u++;

                // The clip plane is transformed with this ray's view so clipping matches the pick
                // camera, not the main camera.
                this.SetupClip(PickProgram, view.ToMatrix());

                var lookup = meshlookup?.RayTraverse(origin.ToDouble3(), dir.ToDouble3(), MEASUREPICK_FAR);
                // When both the mesh grid and the ID map exist, only meshes the grid reports along
                // the ray are tested; otherwise every node is tested against the ray segment.
                if (lookup != null && NodesMap != null)
                {
                    foreach (var meshId in lookup)
                    {
                        if (NodesMap.TryGetValue(meshId, out SlimNode node))
                        {
                            bool intersects = node.IntersectsRaySegment(origin, origin + dir * MEASUREPICK_FAR);
                            if(intersects)
                                this.DrawNode(node, RenderMode.Pick);

                        }
                    }
                }
                else
                {
                    // In this branch lookup is null or NodesMap is null; with a lookup present it
                    // still filters nodes by MeshID.
                    foreach (var n in this.nodes)
                    {
                        bool intersects = n.IntersectsRaySegment(origin, origin + dir * MEASUREPICK_FAR);
                        if (intersects)
                            if (lookup == null || lookup.Contains(n.MeshID))
                                this.DrawNode(n, RenderMode.Pick);
                    }
                }
            }
            this.CleanupPick();
        }

        /// <summary>
        /// Reads back the results of the last AxisMeasurePick: two entries per ray, in ray order,
        /// from framebuffers 1 onward.
        /// </summary>
        public List<PickInfo> ReadAxisMeasurePicks()
        {
            return this.GetPicks(this.pickInvViews, MEASUREPICK_FAR, 1);
        }

        /// <summary>
        /// Turns off AXIS_PICK on the current pick program and restores GL state; the framebuffers
        /// keep their results for later readback.
        /// </summary>
        private void CleanupPick()
        {
            GL.Uniform1(GL.GetUniformLocation(PickProgram, "AXIS_PICK"), 0);
            this.SharedCleanup();
        }

        /// <summary>
        /// Shared start of the measure passes: pick shader bound, culling off so back faces are hit
        /// too, and AXIS_PICK set to 1.
        /// </summary>
        private void SetupPick()
        {
            this.SharedSetup();
            this.SetupInputStage(RenderMode.Pick);
            this.SetupOutputStage();
            GL.Disable(EnableCap.CullFace);
            GL.Uniform1(GL.GetUniformLocation(PickProgram, "AXIS_PICK"), 1);
        }

        /// <summary>
        /// Far distance of the last MeasurePick; ReadMeasurePick needs the same value to decode
        /// depth.
        /// </summary>
        float far;

        /// <summary>
        /// Casts a single perspective measure ray into pick framebuffer 0; call ReadMeasurePick
        /// afterwards to decode the hit. With cullBackFaces, back faces are culled and the range
        /// runs 0.5..pickRange; otherwise both sides are hit and the range runs 0.001..10.
        /// </summary>
        public void MeasurePick(Float3 origin, Float3 dir, bool cullBackFaces, float pickRange)
        {
            this.SetupPick();
            this.SetupPickBuffer();

            Double4x4 view;
            float near;
            if (cullBackFaces)
            {
                GL.Enable(EnableCap.CullFace);
                near = 0.5f;
                far = pickRange;
                view = this.SetupPickProjection(origin: origin, dir: dir, near: near, far: far);
            }
            else
            {
                near = 0.001f;
                far = MEASUREPICK_FAR;
                view = this.SetupPickProjection(origin: origin, dir: dir, near: near, far: far);
            }

            // The shader's FAR must equal the field far, because ReadMeasurePick rescales depth
            // with that field.
            GL.Uniform1(GL.GetUniformLocation(PickProgram, "FAR"), far);
            this.invview = Double4x4.Invert(view);

            // Only the first row of 3 pixels is drawn, which is the row ReadMeasurePick decodes.
            GL.Viewport(0, 0, MEASURE_BUFFER_WIDTH, 1);
            this.SetupClip(PickProgram, view.ToMatrix());

            var lookup = meshlookup?.RayTraverse(origin.ToDouble3(), dir.ToDouble3(), far);

            foreach (var n in this.nodes)
            {
                // With occlusion enabled, opaque nodes hidden in the last frame are skipped, so
                // measuring only hits geometry that was visible.
                if (n.OccludedLastFrame && !n.IsTransparent && OcclusionEnabled)
                    continue;

                if (lookup != null && !lookup.Contains(n.MeshID))
                {
                    continue;
                }

                // The segment test uses the same near and far as the projection, so skipped nodes
                // could not have been drawn anyway.
                if (!n.IntersectsRaySegment(origin + (dir * near), origin + dir*far))
                    continue;
                // The clip plane is passed as null when off.
                if (n.Cull(rc.frustum, ((clipPlane == Float4.Zero) ? null : (Float4?)clipPlane), true))
                {
                    continue;
                }

                this.DrawNode(n, RenderMode.Pick);
            }

            
            this.CleanupPick();
        }

        /// <summary>
        /// Decodes the main hit of the last MeasurePick with its saved inverse view and far; it is
        /// null when the ray hit nothing.
        /// </summary>
        public PickInfo ReadMeasurePick()
        {
            var pickInvViews = new List<Double4x4>() { this.invview };
            var result  = this.GetPicks(pickInvViews, far, 0);
            return result[0];
        }

        /// <summary>
        /// Draws all nodes that survive culling with the measure shader into a temporary target
        /// twice the screen width, then reads it into pixels as RGBA bytes. pixels is reused when
        /// its size matches and set to null when there are no nodes.
        /// </summary>
        public void RenderGBuffer(ref byte[] pixels)
        {
            if (nodes == null)
            {
                pixels = null;
                return;
            }
            SharedSetup();
            // Width is doubled, e.g. a 1080 x 1920 screen gives 2160 x 1920 and 16,588,800 bytes
            // at 4 per pixel.
            int width = (int)this.camera.ScreenResolution.X*2;
            int height = (int)this.camera.ScreenResolution.Y;

            GL.GenRenderbuffers(1, out int colorhandle);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, colorhandle);
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.Rgba8Oes, width, height);

            // Create the depth buffer
            GL.GenRenderbuffers(1, out int depthhandle);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, depthhandle);
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.DepthComponent16, width, height);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);

            // Build the framebuffer
            GL.GenFramebuffers(1, out int gbufferFbo);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, gbufferFbo);
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferSlot.DepthAttachment, RenderbufferTarget.Renderbuffer, depthhandle);
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferSlot.ColorAttachment0, RenderbufferTarget.Renderbuffer, colorhandle);
            FramebufferErrorCode error = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
            if (error != FramebufferErrorCode.FramebufferComplete)
            {
                throw new Exception("RenderBuffer status: " + error);
            }

            GL.Viewport(0, 0, width, height);
            GL.ClearDepth(1);
            GL.DepthMask(true);
            GL.ClearColor(0, 0, 0, 0);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            GPUBuffers.NewFrame();

            SetupInputStage(RenderMode.Measure);
            SetupOutputStage();
            foreach (var leaf in nodes)
            {
                if (!leaf.Cull(rc.frustum, clipPlane, true))
                {
                    DrawNode(leaf, RenderMode.Measure);
                }
            }

            // Reallocating only on a size change lets callers pass the same array every frame.
            if (pixels == null || pixels.Length != width * height * 4)
            {
                pixels = new byte[width * height * 4];
            }
            GL.ReadPixels(0, 0, width, height, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
            // Framebuffer 0 is bound here, but SharedCleanup then rebinds the framebuffer recorded
            // in SharedSetup.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.BindTexture(TextureTarget.Texture2D, 0);

            SharedCleanup();
            // The temporary buffers are deleted after every call, so each call allocates them
            // anew.
            GL.DeleteRenderbuffers(2, new int[] { colorhandle, depthhandle });
            GL.DeleteFramebuffers(1, new int[] { gbufferFbo });
        }

        /// <summary>
        /// Per-node GPU geometry: vertex data, vertex IDs and indices, loaded from each node's
        /// backing file on first use. The static members hold the shared memory budget that decides
        /// when other nodes' buffers are pruned.
        /// </summary>
        private class GPUBuffers : ISlimNodeGPU
        {
            /// <summary>
            /// Buffer order is fixed: 0 vertex data, 1 vertex IDs, 2 indices; DrawNode binds them
            /// by these indices.
            /// </summary>
            public int[] buffers = new int[3];

            /// <summary>
            /// Any GL error during upload becomes an OutOfMemoryException; all three buffers are
            /// then deleted before rethrowing, so a failed node holds no GL buffers.
            /// </summary>
            public GPUBuffers(SlimNode node)
            {
                try
                {
                    GL.GenBuffers(3, buffers);
                    Load(node.VertexBuffer, BufferTarget.ArrayBuffer, buffers[0]);
                    Load(node.VertexIDBuffer, BufferTarget.ArrayBuffer, buffers[1]);
                    Load(node.IndexBuffer, BufferTarget.ElementArrayBuffer, buffers[2]);
                }
                catch (OutOfMemoryException)
                {
                    Dispose();
                    throw;
                }
                // Node memory is only counted after all three uploads succeed.
                node.IncrementMemory();
            }

            public void Dispose()
            {
                GL.DeleteBuffers(3, buffers);
            }

            /// <summary>
            /// ThreadStatic fields run their initializer only on the first thread, so other threads
            /// start with null; Load checks for that.
            /// </summary>
            [ThreadStatic]
            static byte[] loadbuffer = new byte[10];

            /// <summary>
            /// Reads s.Size bytes from s.File at s.Offset into a per-thread scratch array that only
            /// grows, and uploads them as a static GL buffer.
            /// </summary>
            private unsafe void Load(DataSet s, BufferTarget target, int bufferhandle)
            {
                int length = s.Size;
                // E.g. a 10-byte buffer asked for 5000 bytes is replaced by a 5000-byte one, which
                // later smaller loads reuse.
                if (loadbuffer == null || length > loadbuffer.Length)
                    loadbuffer = new byte[length];
                using (var stream = FileSystem.OpenStreamRead(s.File))
                {
                    // A single Read call fills the scratch buffer; GL then uploads s.Size bytes
                    // from it.
                    stream.Seek(s.Offset, SeekOrigin.Begin);
                    stream.Read(loadbuffer, 0, length);
                }
                GL.BindBuffer(target, bufferhandle);
                fixed (byte* o = loadbuffer)
                {
                    GL.BufferData(target, new IntPtr(s.Size), new IntPtr((void*)o), BufferUsage.StaticDraw);
                    // The GL error is checked right after BufferData, so any failure here counts
                    // as out of memory.
                    ErrorCode error = GL.GetErrorCode();
                    if (error != ErrorCode.NoError)
                    {
                        throw new OutOfMemoryException();
                    }
                }
                GL.BindBuffer(target, 0);
            }

            /// <summary>
            /// Free memory budget in KB: the smaller of system slack and the room left under
            /// memoryLimitKB. A negative result is possible and means over budget.
            /// </summary>
            public static int GetFreeMemory()
            {
                var info = new ActivityManager.MemoryInfo();
                Common.Droid.Utilities.Utils.ActivityManager.GetMemoryInfo(info);
                // AvailMem is in bytes, so /1024 gives KB. E.g. 2,000,000,000 bytes give 1,953,125
                // KB, minus 150000 is 1,803,125, and another 100000 comes off while the system
                // reports low memory.
                int avail_slack = (int)(info.AvailMem / 1024) - 150000 - (info.LowMemory ? 100000 : 0);
                // Each new critical memory event lowers the limit once, to 70000 KB below current
                // usage but never under memoryLimitKBSafe.
                if (lastLowMemoryHandled < ExtentedFormsAppCompatActivity.LastCriticalMemoryEvent)
                {
                    lastLowMemoryHandled = DateTime.Now;
                    memoryLimitKB = Math.Max(memoryLimitKBSafe, BimServer.Rendering.SlimNode.MemoryUsageKb - 70000);
                }
                // E.g. a slack of 1,803,125 with a limit of 4,000,000 and usage of 3,950,000 gives
                // min(1,803,125, 50,000) = 50,000.
                int res = Math.Min(avail_slack, memoryLimitKB - BimServer.Rendering.SlimNode.MemoryUsageKb);

                return res;
            }

            /// <summary>
            /// Called at each cleared frame so the next prune in this frame knows it is the first
            /// one.
            /// </summary>
            public static void NewFrame()
            {
                FirstInFrame = true;
            }

            /// <summary>
            /// Passes FirstInFrame by reference so SlimNode.PruneMemory can read and update it
            /// across calls in the same frame.
            /// </summary>
            public static void PruneMemory(List<SlimNode> nodes, int maxmemkb)
            {
                BimServer.Rendering.SlimNode.PruneMemory(nodes, maxmemkb, ref FirstInFrame);
            }

            /// <summary>
            /// Makes sure the node has GPU buffers, pruning other nodes first when the budget is
            /// tight. Returns true only if it uploaded something, which DrawNode uses for its time
            /// cutoff.
            /// </summary>
            public static bool Ensure(SlimNode sn, List<SlimNode> allnodes)
            {
                if (sn.GPUBuffers == null)
                {
                    int freemem = GetFreeMemory();
                    // Under 100000 KB free, other nodes are pruned to free about 60000 KB before
                    // the upload.
                    if (freemem < 100000)
                    {
                        PruneMemory(allnodes, BimServer.Rendering.SlimNode.MemoryUsageKb - 60000);
                    }
                    try
                    {
                        sn.GPUBuffers = new GPUBuffers(sn);
                    }
                    catch (OutOfMemoryException)
                    {
                        // reduce memory usage for subsequent nodes to prevent oscillation
                        memoryLimitKB = Math.Max(300000, BimServer.Rendering.SlimNode.MemoryUsageKb - 100000);
                        // After a failed upload the limit is lowered and memory pruned, and the
                        // upload is tried once more; a second failure propagates to the caller.
                        PruneMemory(allnodes, BimServer.Rendering.SlimNode.MemoryUsageKb - 60000);
                        sn.GPUBuffers = new GPUBuffers(sn);
                    }
                    // True means new buffers were created in this call.
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Budget limits in KB: memoryLimitKB starts high and is lowered on memory events or
            /// failed uploads; memoryLimitKBSafe is its floor when lowered after a critical event.
            /// </summary>
            public static int memoryLimitKB = 4000000;
            public static int memoryLimitKBSafe = 1300000;

            public static DateTime lastmemwrite = DateTime.Now;
            public static DateTime lastLowMemoryHandled = DateTime.MinValue;

            /// <summary>
            /// Shared by all nodes; set by NewFrame and handed to SlimNode.PruneMemory by
            /// reference.
            /// </summary>
            static bool FirstInFrame = false;
        }

        /// <summary>
        /// Per-pass state filled by SetupInputStage and read by DrawNode and the pick helpers; rc
        /// is a field, so writes through it change the stored value.
        /// </summary>
        protected struct RenderContext
        {
            public int wvpHandle;
            public int wvHandle;
            public int idoHandle;
            public int diffuseHandle;
            /// <summary>
            /// Both are stored transposed from the camera matrices, and DrawNode multiplies them as
            /// projection * view * world.
            /// </summary>
            public Matrix4 view, projection;
            public Float3 eyepos;
            /// <summary>
            /// polys counts triangles drawn, plus box estimates, since the last SetupInputStage;
            /// Render stops a slice once it reaches maxpolys.
            /// </summary>
            public int polys, maxpolys;
            public ViewFrustum frustum;
            /// <summary>
            /// Last IDOffset sent to the shader; -1 forces the first node to set it.
            /// </summary>
            public int currentIDO;
            /// <summary>
            /// Framebuffer bound when SharedSetup ran; SharedCleanup and GetPicks return to it.
            /// </summary>
            public int screenFBO;
            public DateTime StartTime;
            /// <summary>
            /// program is the scene shader chosen for the pass; currentProgram is the one actually
            /// bound, which differs while occlusion boxes are drawn.
            /// </summary>
            public int program;
            public int currentProgram;
        }

        /// <summary>
        /// Selects the shader family: Color for the visible image, Pick for encoded hit output,
        /// Measure for the G-buffer pass.
        /// </summary>
        protected enum RenderMode
        {
            Color,
            Pick,
            Measure
        }

        /// <summary>
        /// Rebuilt at the start of every pass, so it is only valid between SetupInputStage and
        /// SharedCleanup.
        /// </summary>
        protected RenderContext rc;
        /// <summary>
        /// First IO error caught in DrawNode during the current pass; reset by SharedSetup and
        /// rethrown by SharedCleanup.
        /// </summary>
        protected IOException ioexception;
    }
}
