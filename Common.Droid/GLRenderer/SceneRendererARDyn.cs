/*
 * Renders a model for augmented reality on OpenGL ES 2.0 in two passes. The wireframe pass draws
 * opaque and then transparent nodes with a normal/depth program, then draws a full-screen quad
 * textured with RenderBuffer through the wireframe program. The AR pass draws nodes with fade,
 * floor/ceiling and background-texture uniforms, then redraws masked nodes with PlaneMode set and
 * finishes with RenderQuad. Both entry points build their shader programs lazily on the first call
 * and start a background distance sort at most once every three seconds. Only RenderAR swaps the
 * sorted list in, re-splitting nodes into masked and unmasked sets from the IDs given to
 * SetElementMaskingObjects.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using BimServer.Rendering;
using Common.DependencyServices;
using RalsaRo.Geometry3D;
using OpenTK;
using OpenTK.Graphics.ES20;
using Float4 = RalsaRo.Geometry3D.Float4;
using Float3x3 = RalsaRo.Geometry2D.Float3x3;
using Task = System.Threading.Tasks.Task;

#endregion

namespace Common.Droid.GLRenderer
{
  public class SceneRendererARDyn : SceneRenderer, ISceneRendererARDyn
  {
    #region fields

    /// <summary>
    /// Copied into rc.maxpolys at the start of each pass.
    /// </summary>
    internal int MaxPolyCount = 6000000;
    /// <summary>
    /// Floor and ceiling heights come from the last two fade planes: the floor is the negated W of
    /// the second-to-last plane and the ceiling is the W of the last plane.
    /// </summary>
    private float FloorPosY;
    private int arProgram = -1;
    private float CeilingPosY;
    /// <summary>
    /// When null, no masking applies and SeperateNodes treats every node as unmasked.
    /// </summary>
    private HashSet<int> MaskingIDs;
    /// <summary>
    /// Built by SeperateNodes. A node holding both masked and unmasked IDs appears in both lists.
    /// </summary>
    private List<SlimNode> MaskedNodes, UnmaskedNodes;
    private int normDepthGBufferProgram = -1;
    private PerformanceController PerformanceController;
    /// <summary>
    /// Starts at MinValue so the first UpdateSorting call always starts a sort.
    /// </summary>
    private DateTime lastSortingTask = DateTime.MinValue;
    /// <summary>
    /// Written by the background task in UpdateSorting, then consumed and reset to null by
    /// RenderAR.
    /// </summary>
    private List<SlimNode> sortedNodes;
    private int wireframeProgram = -1;

    #endregion

    #region properties

    /// <summary>
    /// The fade runs from 5 units short of the far plane to the far plane, for example 95 to 100
    /// when Far is 100.
    /// </summary>
    private float FadeStartDistance => (float) camera.Far - 5;
    private float FadeEndDistance => (float) camera.Far;

    #endregion

    #region constructors?

    public SceneRendererARDyn(Renderer r, bool texture3dsupport) : base(r, texture3dsupport)
    {
    }

    #endregion

    #region methods

    #region public methods

    /// <summary>
    /// Duplicate IDs collapse in the set. The IDs take effect on the next SeperateNodes call, and
    /// in ARSharedSetup only once the mask array object changes.
    /// </summary>
    public void SetElementMaskingObjects(List<int> maskingIDs)
    {
      MaskingIDs = new HashSet<int>(maskingIDs);
    }

    public void RenderWireframe(Action backgroundColorFill = null)
    {
      // Uses SharedSetup directly rather than ARSharedSetup, so masking bits are not written into
      // the mask here.
      SharedSetup();
      ARProgramSetup();
      // Starts a sort, but this pass never swaps sortedNodes in.
      UpdateSorting();

      rc.maxpolys = MaxPolyCount;

      SetupTarget(false, true, backgroundColorFill);
      EnsureRenderBuffer();
      SetupTarget(true, true);

      SetupInputStage(RenderMode.Color, normDepthGBufferProgram);
      SetupOutputStage();
      // With no nodes, the method returns before SharedCleanup and before the composite quad is
      // drawn.
      if (nodes == null) return;

      var aborted = false;

      // Opaque nodes are drawn at once, while transparent ones are deferred so they draw over
      // finished opaque depth. A true result from DrawNode stops all further drawing in this pass.
      foreach (var node in Nodes)
        if (!node.Cull(rc.frustum, clipPlane))
          if (node.IsTransparent) transparents.Add(node);
          else if (DrawNode(node, RenderMode.Color))
          {
            aborted = true;
            break;
          }

      if (!aborted)
      {
        // Transparent nodes are still depth-tested, but they stop writing depth so they cannot
        // hide one another.
        GL.DepthMask(false);
        foreach (var node in transparents)
          if (DrawNode(node, RenderMode.Color))
          {
            aborted = true;
            break;
          }
      }

      SharedCleanup();
      // Clears the bindings on texture units 0 and 1, leaving unit 0 active.
      GL.BindTexture(TextureTarget.Texture2D, 0);
      GL.ActiveTexture(TextureUnit.Texture1);
      GL.BindTexture(TextureTarget.Texture2D, 0);
      GL.ActiveTexture(TextureUnit.Texture0);

      GL.Enable(EnableCap.Blend);
      GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
      GL.BlendEquation(BlendEquationMode.FuncAdd);

      GL.UseProgram(wireframeProgram);
      var quad = new[]
      {
        new TexturedQuad
        {
          texture = RenderBuffer,
          u1 = 0, u2 = 1, v1 = 0, v2 = 1,
          x1 = -1, x2 = 1, y1 = -1, y2 = 1
        }
      };
      var unif_resolution = GL.GetUniformLocation(wireframeProgram, "resolution");
      // Passes the size of one texel in UV units, for example 1/1920 for a 1920-pixel-wide buffer.
      GL.Uniform2(unif_resolution, new Vector2(1f / RenderBuffer.Width, 1f / RenderBuffer.Height));
      QuadRenderer.RenderNoShader(quad, wireframeProgram);
    }

    public void RenderAR(List<Float4> fadeplanes, Texture bgtex, Float3x3 window2tex, Action backgroundColorFill = null)
    {
      ARSharedSetup();
      ARProgramSetup();
      UpdateSorting();

      if (sortedNodes != null)
      {
        // Swapping in the nearest-first list changes Nodes, so the masked and unmasked lists are
        // rebuilt from it.
        Nodes = sortedNodes;
        sortedNodes = null;
        SeperateNodes();
      }

      rc.maxpolys = MaxPolyCount;

      var _arProgram = arProgram;

      SetupTarget(false, true, backgroundColorFill);
      EnsureRenderBuffer();
      SetupTarget(true, false);

      // Clears to transparent black, so pixels that no node covers keep zero alpha.
      GL.ClearColor(0, 0, 0, 0);
      GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

      //original sillhouttes
      SetupInputStage(RenderMode.Color, _arProgram);

      //fading range
      var unif_fadestart = GL.GetUniformLocation(_arProgram, "FadeStart");
      var unif_fadeend = GL.GetUniformLocation(_arProgram, "FadeEnd");
      GL.Uniform1(unif_fadestart, FadeStartDistance);
      GL.Uniform1(unif_fadeend, FadeEndDistance);

      var cullPlanes = new List<Float4>();
      // False when fadeplanes is null or has fewer than two entries. In that case the floor and
      // ceiling become -1000 and 1000, and cullPlanes stays empty.
      if (fadeplanes?.Count > 1)
      {
        var fl = fadeplanes[fadeplanes.Count - 2];
        var ce = fadeplanes[fadeplanes.Count - 1];
        // For example, a floor W of -0.5 gives FloorPosY 0.5, and a ceiling W of 2.5 gives
        // CeilingPosY 2.5.
        FloorPosY = -fl.W;
        CeilingPosY = ce.W;
        cullPlanes.Add(fl);
        cullPlanes.Add(ce);

        var unif_floor = GL.GetUniformLocation(arProgram, "FloorPosY");
        var unif_ceiling = GL.GetUniformLocation(arProgram, "CeilingPosY");
        GL.Uniform1(unif_floor, FloorPosY);
        GL.Uniform1(unif_ceiling, CeilingPosY);
      }
      else
      {
        var unif_floor = GL.GetUniformLocation(arProgram, "FloorPosY");
        var unif_ceiling = GL.GetUniformLocation(arProgram, "CeilingPosY");
        GL.Uniform1(unif_floor, -1000f);
        GL.Uniform1(unif_ceiling, 1000f);
      }

      SetupOutputStage();
      if (nodes == null) return;

      var unif_eyepos = GL.GetUniformLocation(_arProgram, "EyePos");
      GL.Uniform3(unif_eyepos, new Vector3(rc.eyepos.X, rc.eyepos.Y, rc.eyepos.Z));

      var window2texM = window2tex.ToMatrix();
      var unif_window2uv = GL.GetUniformLocation(_arProgram, "Screen2BG");
      GL.UniformMatrix3(unif_window2uv, true, ref window2texM);

      var unif_bgtex = GL.GetUniformLocation(_arProgram, "BGTex");
      // The background texture is bound to unit 1, matching the sampler value set here.
      GL.Uniform1(unif_bgtex, 1);
      GL.ActiveTexture(TextureUnit.Texture1);
      GL.BindTexture(((GLTexture) bgtex).Target, ((GLTexture) bgtex).Handle);

      // Null when meshlookup is null, which turns off the mesh-ID filter below.
      var meshids = meshlookup?.GetMeshIDs(rc.frustum, cullPlanes);

      //normal rendering
      var aborted = false;
      var unif_Matrix = GL.GetUniformLocation(_arProgram, "World");

      var culled = 0;
      var culledByPlane = 0;
      var drawn = 0;
      var skippedByMeshID = 0;
      var skippedpolys = 0;

      // Checks run in a fixed order: frustum, then the floor/ceiling planes, then mesh-ID
      // visibility, then transparency. Only the first check that matches counts the node.
      foreach (var node in nodes)
        if (node.Cull(rc.frustum, clipPlane))
        {
          culled++;
        }
        else if (node.Cull(cullPlanes))
        {
          culledByPlane++;
        }
        else if (meshids != null && !meshids.Contains(node.MeshID))
        {
          // Counts triangles as index count divided by three, for example 36 indices give 12
          // triangles.
          skippedpolys += node.IndexBuffer.Count / 3;
          skippedByMeshID++;
        }
        else if (node.IsTransparent)
        {
          transparents.Add(node);
        }
        else
        {
          var m_wrld = node.World.ToMatrix();
          // Each node's World matrix is uploaded transposed before it is drawn.
          GL.UniformMatrix4(unif_Matrix, true, ref m_wrld);
          drawn++;
          if (DrawNode(node, RenderMode.Color))
          {
            aborted = true;
            break;
          }
        }

      if (!aborted)
      {
        GL.DepthMask(false);
        GL.Enable(EnableCap.Blend);
        GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        GL.BlendEquation(BlendEquationMode.FuncAdd);

        foreach (var node in transparents)
        {
          var m_wrld = node.World.ToMatrix();
          GL.UniformMatrix4(unif_Matrix, true, ref m_wrld);
          if (DrawNode(node, RenderMode.Color))
          {
            aborted = true;
            break;
          }

          // In this loop the counter rises only after a successful draw, whereas the opaque loop
          // counts before drawing.
          drawn++;
        }
      }

      //masking elements
      GL.Enable(EnableCap.Blend);
      GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
      GL.BlendEquation(BlendEquationMode.FuncAdd);

      var unif_plmode = GL.GetUniformLocation(_arProgram, "PlaneMode");
      GL.Uniform1(unif_plmode, 1);

      // MaskedNodes comes from SeperateNodes, which ARProgramSetup runs on its first call.
      foreach (var node in MaskedNodes)
        if (node.Cull(rc.frustum, clipPlane))
        {
          culled++;
        }
        else if (node.Cull(cullPlanes))
        {
          culledByPlane++;
        }
        else if (meshids != null && !meshids.Contains(node.MeshID))
        {
          skippedpolys += node.IndexBuffer.Count / 3;
          skippedByMeshID++;
        }
        else
        {
          drawn++;
          var m_wrld = node.World.ToMatrix();
          GL.UniformMatrix4(unif_Matrix, true, ref m_wrld);
          if (DrawNode(node, RenderMode.Color))
          {
            aborted = true;
            break;
          }
        }

      // Resets PlaneMode so later draws with this program use normal mode.
      GL.Uniform1(unif_plmode, 0);

      SharedCleanup();
      // Clears the bindings on texture units 0, 1 and 2, ending with unit 0 active.
      GL.BindTexture(TextureTarget.Texture2D, 0);
      GL.ActiveTexture(TextureUnit.Texture2);
      GL.BindTexture(TextureTarget.Texture2D, 0);
      GL.ActiveTexture(TextureUnit.Texture1);
      GL.BindTexture(TextureTarget.Texture2D, 0);
      GL.ActiveTexture(TextureUnit.Texture0);

      GL.Enable(EnableCap.Blend);
      GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
      GL.BlendEquation(BlendEquationMode.FuncAdd);
      RenderQuad();
    }

    #endregion

    #region private methods

    protected void UpdateSorting()
    {
      // The eye position is read on the calling thread before the throttle check, so the task
      // sorts for the position of that frame.
      var eye = camera.EyePos.ToFloat3();
      if ((DateTime.Now - lastSortingTask).TotalSeconds < 3) return;
      lastSortingTask = DateTime.Now;

      // The task is not awaited. Its result is published only through sortedNodes, and it iterates
      // Nodes as they are when it runs.
      Task.Run(() =>
      {
        foreach (var n in Nodes)
          n.UpdateMinCameraDist(eye);
        // The list is ordered nearest first by each node's minimum distance to the eye.
        sortedNodes = Nodes.OrderBy(x => x.MinCameraDist).ToList();
      });
    }

    private void SeperateNodes()
    {
      if (MaskingIDs == null)
      {
        UnmaskedNodes = Nodes;
        MaskedNodes = new List<SlimNode>();
        return;
      }

      var maskedNodes = new List<SlimNode>();
      var unmaskedNodes = new List<SlimNode>();

      foreach (var node in Nodes)
      {
        var has_mask = false;
        var has_unmask = false;
        // A node with null ContainedIDs sets neither flag, so it ends up in neither list.
        foreach (var id in node.ContainedIDs ?? new int[] { })
          if (MaskingIDs.Contains(id + node.IDOffset)) has_mask = true;
          else has_unmask = true;

        if (has_mask) maskedNodes.Add(node);
        if (has_unmask) unmaskedNodes.Add(node);
      }

      UnmaskedNodes = unmaskedNodes;
      MaskedNodes = maskedNodes;

      var s = "Seperation of masked nodes -- Total nodes: " + Nodes.Count
              + " Masked: " + maskedNodes.Count
              + " Unmasked: " + unmaskedNodes.Count
              + " (sum: " + (maskedNodes.Count + unmaskedNodes.Count) + ")";
    }

    /// <summary>
    /// Holds the last mask array that received masking bits, compared by reference.
    /// </summary>
    private uint[] _newmaskObject;

    private void ARSharedSetup()
    {
      if (newmask != _newmaskObject)
      {
        _newmaskObject = newmask;
        //masking
        foreach (var id in MaskingIDs ?? Enumerable.Empty<int>())
          newmask[id] = (newmask[id] & 0x00FFFFFF) | 0xFE000000;
        SetMask(newmask);
      }

      SharedSetup();
    }

    private void ARProgramSetup()
    {
      // A positive handle means the programs already exist, so later calls only tick the
      // performance controller.
      if (arProgram > 0)
      {
        PerformanceController.Tick();
        return;
      }

      // Runs once here so MaskedNodes and UnmaskedNodes exist before the first AR draw.
      SeperateNodes();
      arProgram = GLHelper.CreateProgram("AR.vert", "AR.frag", true, new[] {"vPositionNormal", "vFaceID"},
        "#define EXTERNALTEXTURE\n");
      GL.UseProgram(arProgram);

      normDepthGBufferProgram = GLHelper.CreateProgram("AR_norm_depth.vert", "AR_norm_depth.frag", true,
        new[] {"vPositionNormal", "vFaceID"}, "#define EXTERNALTEXTURE\n");
      GL.UseProgram(normDepthGBufferProgram);

      var unif_near = GL.GetUniformLocation(normDepthGBufferProgram, "Near");
      // Near and Far are uploaded only once, when the program is created.
      GL.Uniform1(unif_near, (float) camera.Near);

      var unif_far = GL.GetUniformLocation(normDepthGBufferProgram, "Far");
      GL.Uniform1(unif_far, (float) camera.Far);

      //wireframe program
      var vertShaderSource = "attribute vec2 inpos;\n" + "uniform vec4 positions,uvs;\n" + "varying vec2 tc;\n" +
                             "void main()\n{\n" + "gl_Position = vec4(mix(positions.xy, positions.zw, inpos), 1, 1);\n" +
                             "tc=mix(uvs.xy, uvs.zw, inpos.xy);\n" + "}\n";

      var fragShaderSource = GLHelper.GetEmbeddedResourceString(typeof(GLHelper).Assembly, "AR_wireframe.frag");

      wireframeProgram = GLHelper.CreateProgram(vertShaderSource, fragShaderSource, false, null, "");

      // Created last, so Tick runs only on calls after the programs are built.
      PerformanceController = new PerformanceController();
    }

    #endregion

    #endregion
  }
}
