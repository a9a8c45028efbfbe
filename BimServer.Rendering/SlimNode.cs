/*
 * Unpacks a zip package into an XML scene description and binary buffer files. It then reads that
 * description into a flat list of SlimNode objects and supports per-frame culling, draw ordering,
 * ID masking and GPU memory pruning over them. Unpack writes <base>.xml and either <base>.bin or
 * one file per Stream extension; HasAllFiles checks for these and Load reads them, walking nested
 * Shape elements through LoadShapesCompact to accumulate transforms and compute world bounds.
 * ValidateBinaries can then confirm that each binary file is long enough for every buffer the
 * nodes reference. During rendering, UpdateMask sets the ID flags that both Cull overloads and
 * UpdateMinCameraDist read, and PruneMemory uses the culling state and the shared static
 * MemoryUsageKb counter to release GPU buffers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using RalsaRo.Geometry3D;

namespace BimServer.Rendering
{
    /// <summary>
    /// One drawable unit: world transform, bounds, material colors and references to its vertex,
    /// vertex-ID and index data, plus per-frame culling and ordering state written by the instance
    /// methods.
    /// </summary>
    public class SlimNode
    {
        /// <summary>
        /// Counters incremented by the frustum Cull overload. StatBBCulled counts nodes rejected by
        /// the box test. StatSphereCulled counts nodes already culled before the box test, whether
        /// by disabled IDs, the sphere frustum test or the clip plane.
        /// </summary>
        public static int StatBBCulled;
        public static int StatSphereCulled;

        /// <summary>
        /// Either the shape's accumulated transform or, when the Geometry element has a bounding
        /// center, a transform that maps a unit sphere at the origin onto the node's bounding
        /// sphere.
        /// </summary>
        public Float4x4 World;
        /// <summary>
        /// World-space sphere around the geometry; it keeps its zero default when the Geometry
        /// element has no boundingcenter attribute.
        /// </summary>
        public BoundingSphere WorldBoundingSphere;
        /// <summary>
        /// World-space axis-aligned box around the transformed local box; null when the Geometry
        /// element lacks bbmin, and the culling and ray tests then rely on the sphere alone.
        /// </summary>
        public BoundingBox WorldBoundingBox;
        public bool IsTransparent;
        public Float3 Color;
        public Float3 ColorSpecular;
        /// <summary>
        /// Opacity, computed as 1 minus the material transparency; 1 when no transparency applies.
        /// </summary>
        public float Alpha;
        public int MeshID;
        /// <summary>
        /// Byte ranges in the unpacked binary files, located by DataSet.Get; GPUBufferSize and
        /// ValidateBinaries dereference all three without null checks.
        /// </summary>
        public DataSet VertexBuffer;
        public DataSet VertexIDBuffer;
        public DataSet IndexBuffer;
        /// <summary>
        /// GPU-side copy of the buffers, null while not resident; PruneMemory disposes it and sets
        /// it back to null, and CloneNoGPU does not carry it over.
        /// </summary>
        public ISlimNodeGPU GPUBuffers;
        /// <summary>
        /// Set by UpdateMask from the ID mask: HasEnabledIDs when any contained ID has a nonzero
        /// entry, HasDisabledIDs when any has a zero entry. Both start true, so a node counts as
        /// enabled before any mask is applied.
        /// </summary>
        public bool HasEnabledIDs = true;
        public bool HasDisabledIDs = true;
        /// <summary>
        /// Starts true, so until it is cleared the node is released by the first PruneMemory pass
        /// of a frame and is pushed back 100 units in UpdateMinCameraDist.
        /// </summary>
        public bool OccludedLastFrame = true;
        /// <summary>
        /// Added to each value in ContainedIDs to index into the mask passed to UpdateMask.
        /// </summary>
        public int IDOffset;
        /// <summary>
        /// IDs present in the node, read from the optional ContainedIds data set; null makes
        /// UpdateMask treat the node as both enabled and disabled.
        /// </summary>
        public int[] ContainedIDs;
        /// <summary>
        /// Index ranges with their own world boxes, in XML order; null when the geometry has no
        /// SubMesh elements, which makes ray tests and frustum culling treat the node as one piece.
        /// </summary>
        public List<SubMesh> SubMeshes;
        /// <summary>
        /// Read from the trianglearea attribute, defaulting to -0.001; UpdateMinCameraDist divides
        /// it by the index count, so more area per index moves a node earlier.
        /// </summary>
        public float Area;                          // Calculated Area

        /// <summary>
        /// Written by both Cull overloads; PruneMemory releases the GPU buffers of nodes with this
        /// set.
        /// </summary>
        public bool CulledLastFrame;
        /// <summary>
        /// True when the node survived culling but its bounding sphere straddles a clip plane; both
        /// Cull overloads force it false for culled nodes.
        /// </summary>
        public bool TouchesClipPlane;
        public int[] VisibleIndexRanges;            // These can uses as IndexBuffer ranges when drawing
        /// <summary>
        /// Draw-order key from UpdateMinCameraDist, where the penalties it adds push a node later,
        /// so lower values come first.
        /// </summary>
        public double MinCameraDist;

        /// <summary>
        /// Running total of GPU buffer kilobytes over all nodes, changed through Interlocked in
        /// IncrementMemory and DecrementMemory and compared with the budget in PruneMemory.
        /// </summary>
        public static int MemoryUsageKb;

        /// <summary>
        /// Copies the rest of s into a newly created or truncated file at path and closes that
        /// file; s stays open for the caller.
        /// </summary>
        static void WriteStream(string path, Stream s)
        {
            using (FileStream fs = File.Create(path))
            {
                s.CopyTo(fs);
                fs.Flush();
            }
        }

        /// <summary>
        /// Extracts the package into &lt;outbasefile&gt;.xml plus its binary streams. Every output
        /// is first written under tempbasename with a .tmp suffix and renamed into place only at
        /// the end, so existing outputs are replaced only after all extraction steps succeed.
        /// Example: with tempbasename "t" and a Stream file "data.b01", the stream goes to
        /// "t.b01.tmp" and ends as "&lt;outbasefile&gt;.b01".
        /// </summary>
        public static void Unpack(string dc3file, string outbasefile, string tempbasename = null)
        {
            // Every temp file is recorded here so the final loop can rename it; each name must end
            // in the four characters ".tmp".
            List<string> tempfiles = new List<string>();
            if (tempbasename == null)
                tempbasename = outbasefile; // If you do not need an temp, create it in the same directory (fast). Otherwise specify another directory to separate filesystem io.

            using (Stream dc3 = File.OpenRead(dc3file))
            {
                ZipArchive za = new ZipArchive(dc3, ZipArchiveMode.Read, false);
                using (Stream a = za.GetEntry("structure.xml").Open())
                {
                    WriteStream(tempbasename + ".xml.tmp", a);
                    tempfiles.Add(tempbasename + ".xml.tmp");
                }
                // The XML is parsed from the extracted temp copy; the Stream elements it lists
                // decide how the binaries are extracted.
                XDocument structure; using (var xst = File.OpenRead(tempbasename + ".xml.tmp")) structure = XDocument.Load(xst);
                var streams = structure.Element("Scene").Elements("Stream").ToList();
                // Packages without Stream elements carry a single data.bin entry, which becomes
                // <outbasefile>.bin.
                if (streams.Count < 1) // Old format
                {
                    using (Stream s = za.GetEntry("data.bin").Open())
                    {
                        WriteStream(tempbasename + ".bin.tmp", s);
                        tempfiles.Add(tempbasename + ".bin.tmp");
                    }
                }
                else
                {
                    foreach (var xe in streams)
                    {
                        string bin = xe.Attribute("file").Value;
                        
                        // The presence of delta16 or delta32 marks the stream as delta-encoded
                        // 16-bit or 32-bit values; delta16 takes precedence when both appear.
                        bool d16 = xe.Attribute("delta16") != null;
                        bool d32 = xe.Attribute("delta32") != null;
                        
                        // The temp name keeps only the entry's extension, such as ".b00", so the
                        // output names follow the pattern that HasAllFiles and Load look for.
                        string tempfile = tempbasename + Path.GetExtension(bin) + ".tmp";
                        tempfiles.Add(tempfile);
                        
                        var entry = za.GetEntry(bin);

                        using (Stream s = entry.Open())
                        {
                            if (d16 ||
                                d32)
                            {
                                using (Stream o = File.Create(tempfile))
                                {
                                    // Decoding works in place on 4096-byte chunks. val carries the
                                    // running sum across chunks, so each chunk continues the
                                    // prefix sum where the previous one ended.
                                    var mixbuf = new MixBuffer();
                                    mixbuf.Bytes = new byte[4096];
                                    int l = 1;
                                    int val = 0;
                                    var shorts = mixbuf.Shorts;
                                    var ints = mixbuf.Ints;
                                    while (l > 0)
                                    {
                                        // Fills the whole buffer unless the stream ends first; a
                                        // partial final chunk gives l below 4096, and the next
                                        // call returns 0, which ends the loop.
                                        l = s.ReadAtLeast(mixbuf.Bytes, mixbuf.Bytes.Length, false);
                                        if (d16)
                                        {
                                            // Delta decode: each stored value becomes the sum of
                                            // itself and all earlier values. Example with shorts
                                            // 5, 3, -2: val goes 5, 8, 6, and those replace the
                                            // entries. The short cast wraps sums that leave the
                                            // 16-bit range.
                                            int ie = l / sizeof(short);
                                            for (int i = 0; i < ie; i++)
                                            {
                                                val += shorts[i];
                                                shorts[i] = (short)val;
                                            }
                                        }
                                        else
                                        {
                                            int ie = l / sizeof(int);
                                            for (int i = 0; i < ie; i++)
                                            {
                                                val += ints[i];
                                                ints[i] = val;
                                            }
                                        }
                                        // All l bytes read are written, including a trailing
                                        // remainder too short to form a whole value, which passes
                                        // through undecoded.
                                        o.Write(mixbuf.Bytes, 0, l);
                                    }
                                }
                            }
                            else
                            {
                                // straight copy
                                WriteStream(tempfile, s);
                            }
                        }

                        // interleave16x4 is applied after any delta decode: the file is rewritten
                        // so that each group of four shorts takes one short from each quarter of
                        // the original file.
                        if (xe.Attribute("interleave16x4") != null)
                        {
                            // The decoded file is moved aside and read back through four readers,
                            // while the original temp name receives the interleaved result.
                            string tmpmov = tempfile + ".moved";
                            File.Move(tempfile, tmpmov);
                            using (Stream o = File.Create(tempfile))
                            {
                                Stream[] ss = new Stream[4];
                                var smpbuf = new MixBuffer[4];
                                // Need 4 streams, each reading at different areas
                                for (int i = 0; i < 4; i++)
                                {
                                    ss[i] = File.OpenRead(tmpmov);
                                    // Reader i starts at byte Length*i/4. Example: for a 32-byte
                                    // file the readers start at 0, 8, 16 and 24, and each advances
                                    // by the same chunk size on every pass.
                                    ss[i].Seek(ss[i].Length * i / 4, SeekOrigin.Begin);
                                    smpbuf[i] = new MixBuffer();
                                    smpbuf[i].Bytes = new byte[4096];
                                }
                                var mixbuf = new MixBuffer();
                                // Four times the per-reader chunk, so one output chunk can hold a
                                // short from every reader for each position.
                                mixbuf.Bytes = new byte[4096 * 4];
                                int l = 1;
                                while (l > 0)
                                {
                                    for (int i = 0; i < 4; i++)
                                    {
                                        // Only the count from the last reader is kept. That reader
                                        // starts nearest the end of the file and so runs out
                                        // first, and its count sets how many shorts are taken from
                                        // every reader.
                                        l = ss[i].Read(smpbuf[i].Bytes, 0, smpbuf[i].Bytes.Length);
                                    }
                                    int j = 0;
                                    // Example for the 32-byte file: the last reader returns 8
                                    // bytes, so ie is 4 and the output is s0[0], s1[0], s2[0],
                                    // s3[0], s0[1] and so on for 16 shorts, written as 32 bytes.
                                    int ie = l / sizeof(short);
                                    for (int i = 0; i < ie; i++)
                                    {
                                        for (int k = 0; k < 4; k++)
                                        {
                                            mixbuf.Shorts[j++] = smpbuf[k].Shorts[i];
                                        }
                                    }
                                    o.Write(mixbuf.Bytes, 0, l * 4);
                                }
                                // The readers are closed here, before the moved file is deleted.
                                foreach (var ds in ss)
                                    ds.Dispose();
                            }
                            File.Delete(tmpmov);
                        }
                    }
                }
            }

            // Renames each temp file by dropping the trailing ".tmp" and swapping tempbasename for
            // outbasefile. Any existing output is deleted first because File.Move does not
            // overwrite. Example: "t.xml.tmp" becomes "<outbasefile>.xml".
            foreach (string f in tempfiles)
            {
                string outfile = f.Substring(0, f.Length - 4).Replace(tempbasename, outbasefile);
                if (File.Exists(outfile))
                    File.Delete(outfile);
                File.Move(f, outfile);
            }
        }

        /// <summary>
        /// Reports whether Unpack's outputs exist for baseFileName: the .xml plus either the
        /// single-stream .bin or the three stream files .b00, .b01 and .b02.
        /// </summary>
        public static bool HasAllFiles(string baseFileName)
        {
            if (!File.Exists(baseFileName + ".xml"))
                return false;
            return File.Exists(baseFileName + ".bin") ||
                   (File.Exists(baseFileName + ".b00") &&
                    File.Exists(baseFileName + ".b01") &&
                    File.Exists(baseFileName + ".b02"));
        }

        /// <summary>
        /// Checks that each binary file is long enough for the farthest-reaching data set any node
        /// points into, throwing if not. Example: if the largest end in one file comes from a data
        /// set with Offset 1000 and Size 200, that file must be at least 1200 bytes long.
        /// </summary>
        public static void ValidateBinaries(IEnumerable<SlimNode> nodes)
        {
            var maxOffsets = new Dictionary<string, DataSet>();

            void UpdateMaxOffset(DataSet set)
            {
                // Keeps, for each file, the data set whose Offset + Size is largest; the first set
                // seen for a file seeds the entry.
                if (!maxOffsets.TryGetValue(set.File, out DataSet max))
                {
                    maxOffsets[set.File] = set;
                    return;
                }

                if (max.Offset + max.Size < set.Offset + set.Size)
                {
                    maxOffsets[set.File] = set;
                }
            }

            foreach (var node in nodes)
            {
                UpdateMaxOffset(node.IndexBuffer);
                UpdateMaxOffset(node.VertexBuffer);
                UpdateMaxOffset(node.VertexIDBuffer);
            }

            foreach (var max in maxOffsets.Values)
            {
                int num = max.Offset + max.Size;
                // FileInfo.Length reads the size from disk, so a missing file throws here rather
                // than producing the message below.
                long length = new FileInfo(max.File).Length;
                if (length < num)
                    throw new Exception(string.Format("Too small binary file: {0}. Expected at least {1} bytes, but file is {2} bytes", max.File, num, length));
            }
        }

        /// <summary>
        /// Reads the compact scene XML and returns one SlimNode per Shape that has a Geometry
        /// element, translated by offset. If databin exists it is the only binary file. Otherwise
        /// databin minus its last four characters is the base and each Stream's extension is
        /// appended, so "model.bin" with streams ".b00" and ".b01" yields "model.b00" and
        /// "model.b01", in Stream order, for DataSet.Get to resolve against.
        /// </summary>
        public static IEnumerable<SlimNode> Load(string structurexml, string databin, RalsaRo.Geometry3D.Double3 offset)
        {
            XDocument structure; using (var fs = File.OpenRead(structurexml)) structure = XDocument.Load(fs);

            var scene = structure.Element("Scene");

            var binaryfiles = new List<string>();
            if (File.Exists(databin))
            {
                // Old format
                binaryfiles.Add(databin);
            }
            else
            {
                string datapath = databin.Substring(0, databin.Length - 4);
                binaryfiles.AddRange(scene.Elements("Stream").Select(x => datapath + Path.GetExtension(x.Attribute("file").Value)));
            }

            // Only a Scene with compact="true", in any letter case, is accepted.
            if (scene == null || scene.Attribute("compact") == null || scene.Attribute("compact").Value.ToLower() != "true")
                throw new Exception("Not compact format");

            var nodes = new List<SlimNode>();
            foreach (var x in scene.Elements("Shape"))
            {
                // The offset is converted from double to float and used as the root parent
                // transform, so every shape's world transform ends with this translation.
                LoadShapesCompact(x, binaryfiles, Float4x4.CreateTranslation(new Float3((float)offset.X, (float)offset.Y, (float)offset.Z)), nodes);
            }

            return nodes;
        }

        /// <summary>
        /// Returns defvalue when the attribute is absent; a present attribute goes through
        /// Float3.Parse.
        /// </summary>
        private static Float3 ReadFloat3(XElement element, string attribute, Float3 defvalue)
        {
            if (element.Attribute(attribute) == null)
                return defvalue;
            return Float3.Parse(element.Attribute(attribute).Value);
        }

        private static float ReadFloat(XElement element, string attribute, float defvalue)
        {
            if (element.Attribute(attribute) == null)
                return defvalue;
            // Parsed with the invariant culture, so a dot is the decimal separator whatever the
            // machine's locale.
            return float.Parse(element.Attribute(attribute).Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a shape's local transform from an optional Transformation element, returning
        /// identity when there is none. Scale defaults to 1, translation to 0 and rotation to angle
        /// 0 about the X axis. The product is scale, then rotation, then translation, in the same
        /// left-to-right order that LoadShapesCompact uses to put a child before its parent.
        /// </summary>
        private static Float4x4 ReadTransformation(XElement shapeelement)
        {
            var tfe = shapeelement.Element("Transformation");
            if (tfe != null)
            {
                Float3 scale = new Float3(1, 1, 1), translation = new Float3(0, 0, 0);
                if (tfe.Attribute("translation") != null)
                    translation = Float3.Parse(tfe.Attribute("translation").Value);
                if (tfe.Attribute("scale") != null)
                    scale = Float3.Parse(tfe.Attribute("scale").Value);

                Float3 axis = new Float3(1, 0, 0);
                float angle = 0;
                if (tfe.Attribute("rotation") != null)
                {
                    // The rotation attribute holds four numbers separated by single spaces: axis
                    // X, Y, Z, then the angle.
                    var arr = tfe.Attribute("rotation").Value.Split(' ').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    axis = new Float3(arr[0], arr[1], arr[2]);
                    angle = arr[3];
                }
                return Float4x4.CreateScaling(scale) * Float4x4.CreateAxisRotation(angle, axis) * Float4x4.CreateTranslation(translation);
            }

            return Float4x4.Identity;
        }

        /// <summary>
        /// Returns a shallow copy, so reference fields such as the data sets, ContainedIDs and
        /// SubMeshes are shared with the original. GPUBuffers is cleared so that PruneMemory on the
        /// clone neither disposes the original's buffers nor subtracts them from MemoryUsageKb.
        /// </summary>
        public SlimNode CloneNoGPU()
        {
            SlimNode ns = (SlimNode)this.MemberwiseClone();
            ns.GPUBuffers = null;
            return ns;
        }

        /// <summary>
        /// Sum of the three data set sizes, treated as bytes by the kilobyte counter.
        /// </summary>
        public int GPUBufferSize()
        {
            return VertexBuffer.Size + VertexIDBuffer.Size + IndexBuffer.Size;
        }

        /// <summary>
        /// Adds this node's size in whole kilobytes, truncated: a 3000-byte node adds 2, and a node
        /// under 1024 bytes adds 0. DecrementMemory uses the same rounding, so the pair cancels as
        /// long as the sizes do not change between the calls.
        /// </summary>
        public void IncrementMemory()
        {
            Interlocked.Add(ref MemoryUsageKb, GPUBufferSize() / 1024);
        }

        public void DecrementMemory()
        {
            // The minus is applied before the division, and integer division truncates toward
            // zero, so -3000 / 1024 is -2, matching the increment.
            Interlocked.Add(ref MemoryUsageKb, -GPUBufferSize() / 1024);
        }

        /// <summary>
        /// Frees GPU buffers to stay under maxmemkb. On the first call of a frame, marked by
        /// firstInFrame, it releases every culled or occluded node and clears the flag so later
        /// calls that frame skip this pass. It then releases nodes from the end of the list toward
        /// the start until usage drops below the budget, so list order decides which nodes lose
        /// their buffers first.
        /// </summary>
        public static void PruneMemory(List<SlimNode> nodes, int maxmemkb, ref bool firstInFrame)
        {
            // A node without GPU buffers is left untouched, so releasing a node more than once
            // does nothing.
            Action<SlimNode> releaseGpuBuffers = sn =>
            {
                if (sn.GPUBuffers != null)
                {
                    sn.DecrementMemory();
                    sn.GPUBuffers.Dispose();
                    sn.GPUBuffers = null;
                }
            };
            if (firstInFrame)
            {
                // Once per frame, release the buffers of all culled or occluded nodes
                firstInFrame = false;
                foreach (var node in nodes)
                {
                    if (node.CulledLastFrame || node.OccludedLastFrame)
                    {
                        releaseGpuBuffers.Invoke(node);
                    }
                }
            }

            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                // The budget is checked before each release, so the loop stops as soon as usage is
                // under maxmemkb, or after visiting every node.
                if (MemoryUsageKb < maxmemkb)
                    break;
                releaseGpuBuffers.Invoke(nodes[i]);
            }
        }

        // Culls the node if outside the edge-planes, and checks if the node touches the clip plane.
        public bool Cull(List<Float4> clipplanes)
        {
            // A node with no enabled IDs starts out culled and skips all plane tests.
            CulledLastFrame = !HasEnabledIDs;
            TouchesClipPlane = false;

            // Is this node completely outside one of the edge-planes?
            foreach (var plane in clipplanes)
            {
                if (CulledLastFrame)
                    break;
                // Plane value of the sphere center, XYZ·center + W, with negative on the culled
                // side. Example: plane (0,0,1,-5) and center z 4 give -1; with radius 2, -1 + 2 =
                // 1 is not below zero so the node is kept, and -1 - 2 < 0 marks it as touching.
                float dist = plane.XYZ.Dot(WorldBoundingSphere.Center) + plane.W;
                CulledLastFrame |= dist + WorldBoundingSphere.Radius < 0;

                // Check even further with the bounding box, if it exists
                if (WorldBoundingBox != null)
                {
                    // Picks the box corner farthest along the plane normal; if even that corner is
                    // on the negative side, so is the whole box.
                    Float3 bbp = new Float3(plane.X > 0 ? WorldBoundingBox.Max.X : WorldBoundingBox.Min.X,
                                            plane.Y > 0 ? WorldBoundingBox.Max.Y : WorldBoundingBox.Min.Y,
                                            plane.Z > 0 ? WorldBoundingBox.Max.Z : WorldBoundingBox.Min.Z);
                    CulledLastFrame |= plane.XYZ.Dot(bbp) + plane.W < 0;
                }

                // Touching is recorded only for planes tested while the node is still unculled.
                if (!CulledLastFrame)
                    TouchesClipPlane |= dist - WorldBoundingSphere.Radius < 0;
            }

            // This make sure the nodes are culled in clipping mode
            if (CulledLastFrame)
                TouchesClipPlane = false;

            return CulledLastFrame;
        }

        // Raytraces, to check if the raysegment [p0,p1] may test positive against content of the node.
        public bool IntersectsRaySegment(Float3 p0, Float3 p1)
        {
            // Tests run from cheapest to most specific: sphere, node box, then submesh boxes. Any
            // failure rules the node out, and passing the coarse tests with no submeshes counts as
            // a possible hit.
            if (!WorldBoundingSphere.IntersectsRaySegment(p0, p1))
                return false;
            if (WorldBoundingBox != null && !WorldBoundingBox.IntersectsRaySegment(p0, p1))
                return false;
            if (SubMeshes == null)
                return true;
            foreach (var sm in SubMeshes)
                if (sm.WorldBoundingBox.IntersectsRaySegment(p0, p1))
                    return true;
            return false;
        }

        /// <summary>
        /// Frustum test with an optional clip plane and a box refinement; when checkEnabled is
        /// false, nodes without enabled IDs are still tested geometrically. When the node box only
        /// partly intersects the frustum and submeshes exist, VisibleIndexRanges is rebuilt as
        /// low/high pairs covering the visible submeshes.
        /// </summary>
        public bool Cull(ViewFrustum frustum, Float4? clipplane, bool checkEnabled = true)
        {
            CulledLastFrame = (checkEnabled && !HasEnabledIDs) ||
                              !frustum.OffsetInside(WorldBoundingSphere.Center.ToDouble3(), WorldBoundingSphere.Radius);
            TouchesClipPlane = false;

            // Check against the clipping plane
            if (!CulledLastFrame && clipplane != null)
            {
                // Same plane arithmetic as the list overload: culled when the whole sphere is
                // below the plane, touching when it straddles it.
                float dist = clipplane.Value.XYZ.Dot(WorldBoundingSphere.Center) + clipplane.Value.W;
                CulledLastFrame |= dist + WorldBoundingSphere.Radius < 0;
                TouchesClipPlane = !CulledLastFrame && dist - WorldBoundingSphere.Radius < 0;
            }

            // Check against our bounding box
            if (!CulledLastFrame && WorldBoundingBox != null)
            {
                // The box test runs only for nodes that passed the sphere and plane tests; Outside
                // culls the node, and any other status keeps it.
                var status = frustum.BBoxIntersecting(WorldBoundingBox.Min.ToDouble3(), WorldBoundingBox.Max.ToDouble3());
                if (status == ViewFrustum.IntersectStatus.Outside)
                {
                    CulledLastFrame = true;
                    StatBBCulled++;
                }
                else
                {
                    // Make submesh data
                    VisibleIndexRanges = null;
                    // Ranges are computed only when the box crosses the frustum edge; a node fully
                    // inside keeps VisibleIndexRanges null.
                    if (status == ViewFrustum.IntersectStatus.Intersecting && SubMeshes != null)
                    {
                        // low and high track the current run of adjacent visible submeshes;
                        // starting both at 0 lets a first submesh that begins at index 0 extend
                        // the run directly.
                        int low = 0, high = 0;
                        // Appends the current run as a low/high pair, growing the array by two
                        // each time.
                        Action appendVisibleRange = () =>
                        {
                            if (VisibleIndexRanges == null)
                                VisibleIndexRanges = new int[2];
                            else
                            {
                                var vis = new int[VisibleIndexRanges.Length + 2];
                                VisibleIndexRanges.CopyTo(vis, 0);
                                VisibleIndexRanges = vis;
                            }
                            VisibleIndexRanges[VisibleIndexRanges.Length - 2] = low;
                            VisibleIndexRanges[VisibleIndexRanges.Length - 1] = high;
                        };
                        foreach (var sm in SubMeshes)
                        {
                            if (frustum.BBoxIntersecting(sm.WorldBoundingBox.Min.ToDouble3(), sm.WorldBoundingBox.Max.ToDouble3()) != ViewFrustum.IntersectStatus.Outside)
                            {
                                // A visible submesh whose IdxLow equals the run's high extends the
                                // run; otherwise the finished run, if non-empty, is stored and a
                                // new one starts. Example: ranges 0-300, 300-600 and 600-900 with
                                // the middle one outside give the pairs 0,300 and 600,900.
                                if (sm.IdxLow == high)
                                    high = sm.IdxHigh;
                                else
                                {
                                    if (low < high)
                                        appendVisibleRange();
                                    low = sm.IdxLow;
                                    high = sm.IdxHigh;
                                }
                            }
                        }
                        // The last run is stored unless it is empty or spans the whole buffer from
                        // 0 to IndexBuffer.Count, so a fully visible contiguous set leaves the
                        // array null. With no visible submesh, low and high stay 0 and nothing is
                        // stored.
                        if (low < high && (low > 0 || high < IndexBuffer.Count))
                            appendVisibleRange();
                    }
                }
            }
            else if (CulledLastFrame)
                StatSphereCulled++;

            return CulledLastFrame;
        }

        // Updates the draw-order priority of the node.
        // Returns true if the eye is inside the bounding sphere
        public bool UpdateMinCameraDist(Float3 eyepos)
        {
            // Distance from the eye to the sphere center; subtracting the radius below gives the
            // distance to the sphere surface, clamped to 0 when the eye is inside.
            float centerDist = (WorldBoundingSphere.Center - eyepos).Length();
            // Area per index; the +1000 keeps the divisor positive for empty nodes and damps the
            // value for small ones.
            float triangleDensity = Area / (IndexBuffer.Count + 1000);
            // Example: eye 50 from the center, radius 10, Area 20, IndexBuffer.Count 9000 gives 40
            // - (20/10000)*1000 + 0.01 = 38.01, plus 100 each if the node has no enabled IDs or
            // was occluded.
            MinCameraDist = Math.Max(0, centerDist - WorldBoundingSphere.Radius) * 1 -  // [0;inf] unit->dist
                            triangleDensity * 1000 +                                    // [0,~40] m^2/triangle->transparancy
                            WorldBoundingSphere.Radius * 0.001 +                        // Prefer smaller models earlier
                            (HasEnabledIDs ? 0 : 100) +                                 // Let filtered objects go last
                            (OccludedLastFrame ? 100 : 0);                              // Let occluded objects go last
            return (centerDist < WorldBoundingSphere.Radius);
        }

        /// <summary>
        /// Recomputes both ID flags of each node from a per-ID mask, where a nonzero entry means
        /// enabled. IDs whose offset index falls beyond the mask are ignored, so a node whose IDs
        /// all lie beyond it ends with both flags false and is culled by a Cull call that checks
        /// enabled IDs. Example: IDOffset 10, ContainedIDs {0, 1}, mask[10] = 1 and mask[11] = 0
        /// set both flags.
        /// </summary>
        public static void UpdateMask(IEnumerable<SlimNode> nodes, uint[] mask)
        {
            foreach (var node in nodes)
            {
                // A node without ContainedIDs is both enabled and disabled; otherwise both flags
                // start false and the scan sets them.
                node.HasEnabledIDs = node.HasDisabledIDs = node.ContainedIDs == null;
                if (!node.HasEnabledIDs)
                {
                    foreach (var ci in node.ContainedIDs)
                    {
                        int i = ci + node.IDOffset;
                        if (i < mask.Length)
                        {
                            uint bit = mask[i];
                            node.HasEnabledIDs |= bit != 0;
                            node.HasDisabledIDs |= bit == 0;
                            // Once both flags are true, no further ID can change them, so the scan
                            // stops.
                            if (node.HasEnabledIDs && node.HasDisabledIDs)
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively turns one Shape element and its Children into nodes, appending them to
        /// result depth-first with parents before children. The world transform is the local
        /// transform times parent, and children receive this transform rather than the unit-sphere
        /// World that may replace node.World. Shapes without Geometry add no node but still pass
        /// their transform down.
        /// </summary>
        private static void LoadShapesCompact(XElement shapeelement, List<string> binaryfiles, Float4x4 parent, List<SlimNode> result)
        {
            Float4x4 transform = ReadTransformation(shapeelement) * parent;

            var geoelement = shapeelement.Element("Geometry");
            if (geoelement != null)
            {
                var node = new SlimNode();
                node.World = transform;
                // Defaults used when there is no Material: mid grey, opaque, no specular.
                node.Color = new Float3(0.5f, 0.5f, 0.5f);
                node.IsTransparent = false;
                node.Alpha = 1.0f;
                node.ColorSpecular = new Float3(0, 0, 0);

                var materialelement = shapeelement.Element("Material");

                if (materialelement != null)
                {
                    var matparamelement = materialelement.Element("MaterialParams");
                    float transparency = 1;
                    var trAttr = matparamelement.Attribute("is_transparent");
                    var tAttr = matparamelement.Attribute("transparency");
                    // The transparency value is used only when is_transparent is "true" in any
                    // case, and Alpha is 1 minus it. Example: transparency 0.3 gives Alpha 0.7 and
                    // IsTransparent true, while 0.005 gives Alpha 0.995, which is not under 0.99,
                    // so IsTransparent stays false though Alpha keeps 0.995.
                    if (trAttr != null && trAttr.Value.ToLower() == "true" && tAttr != null)
                        transparency = 1.0f - float.Parse(tAttr.Value, CultureInfo.InvariantCulture);

                    node.IsTransparent = transparency < 0.99f;
                    node.Alpha = transparency;

                    if (matparamelement.Attribute("diffuse") != null)
                    {
                        // diffuse holds at least three integers separated by spaces or commas,
                        // mapped from 0-255 to 0-1; for example 255 128 0 gives (1, 0.502, 0).
                        var diffarr = matparamelement.Attribute("diffuse").Value.Split(' ', ',').Select(x => int.Parse(x)).ToArray();
                        node.Color = new Float3(diffarr[0] / 255.0f, diffarr[1] / 255.0f, diffarr[2] / 255.0f);
                    }

                    if (matparamelement.Attribute("specular") != null)
                    {
                        var specarr = matparamelement.Attribute("specular").Value.Split(' ', ',').Select(x => int.Parse(x)).ToArray();
                        node.ColorSpecular = new Float3(specarr[0] / 255.0f, specarr[1] / 255.0f, specarr[2] / 255.0f);

                        // Scale it down so it's not too shiny
                        float len = node.ColorSpecular.Length();
                        // Example: specular 255 255 255 gives (1,1,1) with length about 1.732,
                        // which is scaled to length 1, about 0.577 per channel.
                        if (len > 1)
                            node.ColorSpecular *= (1f / len);
                    }
                }

                if (geoelement.Attribute("boundingcenter") != null)
                {
                    var boundingcenter = ReadFloat3(geoelement, "boundingcenter", Float3.Zero);
                    var center = transform.TransformCoordinate(boundingcenter);
                    var radius = ReadFloat(geoelement, "boundingradius", 0);
                    // The world radius is measured by transforming an offset of radius/1.73 on
                    // every axis, whose length is radius times √3/1.73, just over radius; the
                    // transformed length reflects how the transform scales along that diagonal.
                    var radcornerdist = (center - transform.TransformCoordinate(boundingcenter + new Float3(radius / 1.73f, radius / 1.73f, radius / 1.73f))).Length();
                    node.WorldBoundingSphere = new BoundingSphere() { Center = center, Radius = radcornerdist };

                    // We make a scaling matrix to check intersect against a unit-sphere
                    node.World = Float4x4.CreateScaling(new Float3(radius, radius, radius)) *
                                 Float4x4.CreateTranslation(boundingcenter) * transform;
                }

                // Builds a world-space axis-aligned box from an element's local bbmin and bbmax.
                // All eight corners are transformed, with i, j and k choosing min or max per axis,
                // and the componentwise extremes are kept, so a rotated box is fully enclosed.
                // Missing attributes default to the origin.
                Func<XElement, BoundingBox> getBB = (XElement xe) =>
                {
                    var localCorners = new[] { ReadFloat3(xe, "bbmin", Float3.Zero), ReadFloat3(xe, "bbmax", Float3.Zero) };
                    var worldMin = transform.TransformCoordinate(localCorners[0]);
                    // Both extremes are seeded with a real transformed corner, which is visited
                    // again in the loop, so no infinite start values are needed.
                    var worldMax = worldMin;
                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            for (int k = 0; k < 2; k++)
                            {
                                var cp = transform.TransformCoordinate(new Float3(localCorners[i].X, localCorners[j].Y, localCorners[k].Z));
                                worldMin = Float3.Min(worldMin, cp);
                                worldMax = Float3.Max(worldMax, cp);
                            }
                        }
                    }

                    return new BoundingBox() { Min = worldMin, Max = worldMax };
                };
                if (geoelement.Attribute("bbmin") != null)
                {
                    node.WorldBoundingBox = getBB(geoelement);
                }
                else
                    node.WorldBoundingBox = null;

                foreach (var smeshElement in geoelement.Elements("SubMesh"))
                {
                    // idxlow and idxhigh are required on every SubMesh; Cull joins consecutive
                    // submeshes into one run when one's idxlow equals the previous idxhigh.
                    int idxlow = int.Parse(smeshElement.Attribute("idxlow").Value);
                    int idxhigh = int.Parse(smeshElement.Attribute("idxhigh").Value);

                    if (node.SubMeshes == null)
                        node.SubMeshes = new List<SubMesh>();

                    node.SubMeshes.Add(new SubMesh() { WorldBoundingBox = getBB(smeshElement), IdxLow = idxlow, IdxHigh = idxhigh });
                }

                // Without trianglearea the area is -0.001, which makes the density term in
                // UpdateMinCameraDist slightly positive instead of negative.
                node.Area = ReadFloat(geoelement, "trianglearea", -1.0f / 1000);

                // Each buffer is resolved against the binary file list from a child element name
                // and a format string passed through to DataSet.Get.
                node.VertexBuffer = DataSet.Get(binaryfiles, geoelement, "Coordinates", "4in16");
                node.IndexBuffer = DataSet.Get(binaryfiles, geoelement, "TriangleIndices", "1u16");
                node.VertexIDBuffer = DataSet.Get(binaryfiles, geoelement, "VertexIds", "1u32");

                // ContainedIds is requested with no format; when Get returns null, ContainedIDs
                // stays null and UpdateMask marks the node both enabled and disabled.
                var el = DataSet.Get(binaryfiles, geoelement, "ContainedIds", null);
                if (el != null)
                    node.ContainedIDs = el.ReadIndices();

                result.Add(node);
            }

            var children = shapeelement.Element("Children");
            if (children != null)
            {
                foreach (var child in children.Elements("Shape"))
                {
                    // Children inherit this shape's world transform as their parent.
                    LoadShapesCompact(child, binaryfiles, transform, result);
                }
            }
        }

        /// <summary>
        /// Sphere used for frustum, clip-plane and ray tests; as a value type it defaults to zero
        /// center and radius.
        /// </summary>
        public struct BoundingSphere
        {
            public Float3 Center;
            public float Radius;

            /// <summary>
            /// Projects the center onto the normalized segment direction to get dirdist, then the
            /// squared perpendicular distance f, then the entry and exit distances t0 and t1. The
            /// segment hits when entry is before its end and exit after its start. Example: p0
            /// origin, p1 (10,0,0), center (5,1,0), radius 2 give dirdist 5, f 1, r2 3, t0 ≈ 3.27
            /// and t1 ≈ 6.73, so it returns true.
            /// </summary>
            public bool IntersectsRaySegment(Float3 p0, Float3 p1)
            {
                // from http://www.lighthouse3d.com/tutorials/maths/ray-sphere-intersection/
                var dif = Center - p0; float dirdist = dif.Dot(Float3.Normalize(p1 - p0));
                float f = dif.Dot(dif) - dirdist * dirdist;
                float r2 = Radius * Radius - f;
                if (r2 < 0) return false; // misses sphere
                float rt = (float)Math.Sqrt(r2);
                float t0 = dirdist - rt;
                float t1 = dirdist + rt;
                return t0 < p0.Dist(p1) && t1 > 0;
            }
        }

        /// <summary>
        /// Axis-aligned box in world space; Contains includes points on every face.
        /// </summary>
        public class BoundingBox
        {
            public Float3 Min, Max;

            public bool Contains(Float3 p)
            {
                return p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
            }

            /// <summary>
            /// Slab test on p0 + t*(p1 - p0), so t runs from 0 at p0 to 1 at p1, and the final
            /// check keeps overlaps of [tmin, tmax] with [0, 1]. A zero direction component makes
            /// its reciprocal infinite, so that axis's interval is unbounded when p0 lies strictly
            /// inside the slab. Example: box (0,0,0)-(1,1,1), p0 (-1,0.5,0.5), p1 (3,0.5,0.5): x
            /// gives 0.25 to 0.5, y and z are unbounded, so it returns true.
            /// </summary>
            public bool IntersectsRaySegment(Float3 p0, Float3 p1)
            {
                // Well-known "slabs" algorithm
                var dir = p1 - p0;
                // The direction signs choose the near face on each axis, so each axis's entry t is
                // never above its exit t.
                bool dirxneg = dir.X < 0;
                bool diryneg = dir.Y < 0;
                bool dirzneg = dir.Z < 0;
                float dirxrc = 1 / dir.X, diryrc = 1 / dir.Y, dirzrc = 1 / dir.Z;
                float tmin = ((dirxneg ? Max.X : Min.X) - p0.X) * dirxrc;
                float tmax = ((dirxneg ? Min.X : Max.X) - p0.X) * dirxrc;
                float tymin = ((diryneg ? Max.Y : Min.Y) - p0.Y) * diryrc;
                float tymax = ((diryneg ? Min.Y : Max.Y) - p0.Y) * diryrc;
                // Disjoint x and y intervals leave no common t, so the line misses the box;
                // otherwise the two intervals are intersected.
                if (tmin > tymax || tymin > tmax) return false;
                if (tymin > tmin) tmin = tymin;
                if (tymax < tmax) tmax = tymax;
                float tzmin = ((dirzneg ? Max.Z : Min.Z) - p0.Z) * dirzrc;
                float tzmax = ((dirzneg ? Min.Z : Max.Z) - p0.Z) * dirzrc;
                if (tmin > tzmax || tzmin > tmax) return false;
                if (tzmin > tmin) tmin = tzmin;
                if (tzmax < tmax) tmax = tzmax;
                return tmin <= 1 && tmax >= 0;
            }
        }

        /// <summary>
        /// Index range from IdxLow to IdxHigh in the node's index buffer, with its own world box,
        /// created only by LoadShapesCompact.
        /// </summary>
        public class SubMesh
        {
            public BoundingBox WorldBoundingBox;
            public int IdxLow, IdxHigh;
        }

        // Hack to view ints as shorts without unsafe mode
        [StructLayout(LayoutKind.Explicit, Pack = 2)]
        private class MixBuffer
        {
            /// <summary>
            /// All three fields sit at offset 0, so assigning Bytes makes Shorts and Ints refer to
            /// the same array object. The code assigns only Bytes and reads or writes through the
            /// other two, which changes the underlying bytes in place.
            /// </summary>
            [FieldOffset(0)]
            public byte[] Bytes;
            [FieldOffset(0)]
            public short[] Shorts;
            [FieldOffset(0)]
            public int[] Ints;
        }
    }
}
