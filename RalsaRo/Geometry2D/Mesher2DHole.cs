/*
 * Triangulates a polygon with holes in two passes over a half-edge structure. First, a sweep from
 * top to bottom inserts diagonals that cut the region into y-monotone pieces. Then each piece is
 * split into triangles by a stack walk. Each HalfEdge2D is a vertex linked to its Next and Prev on
 * one boundary cycle. Diagonals are spliced in as twin pairs, and ExtractPolygons reads the faces
 * back by following Next. The Touched field serves in turn as vertex class, chain label and
 * visited mark, so each stage resets it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaRo.Geometry2D
{
    public class Mesher2DHole
    {
        /// <summary>
        /// Set by AddPolygon when it reversed the outer ring; the mesh builders then swap the first
        /// two corners of each triangle so the output keeps the input ring's orientation. Nothing
        /// here sets it back to false except the entry points.
        /// </summary>
        private bool _outerCW;

        public Mesher2DHole()
        {

        }

        public void DumpPolygon(List<Double2> polygon, List<List<Double2>> holes, bool exception)
        {
        }

        /// <summary>
        /// Returns one three-point array per triangle. Faces are extracted twice: once after
        /// MakeMonotone to get the monotone pieces, then once per piece after TriangulateMonotone
        /// has split it into triangles.
        /// </summary>
        public List<Double2[]> TriangulatePolygon(List<Double2> polygon, List<List<Double2>> holes)
        {
            // Reset first, since AddPolygon only ever sets it to true and a previous call would
            // otherwise leave it set.
            _outerCW = false;
            // produce monotone polygons
            var monotonePolygons = MakeMonotone(polygon, holes);
            // assume polygon is monotone -> proceed to triangulation
            var monotones = ExtractPolygons(monotonePolygons);
            var triangles = new List<List<HalfEdge2D>>();
            foreach (var monotone in monotones)
            {
                // triangulate each monotone polygon
                TriangulateMonotone(monotone);
                triangles.AddRange(ExtractPolygons(monotone));
            }

            var mesh = new List<Double2[]>();
            foreach (var triangle in triangles)
            {
                // ExtractPolygons already drops faces with fewer than three vertices, so this
                // catches larger faces; only their first three vertices are still emitted.
                if (triangle.Count != 3)
                {
                    DumpPolygon(polygon, holes, false);
                }

                // Swapping the first two corners reverses each triangle's winding back to match
                // the outer ring as it was given.
                if (_outerCW)
                    mesh.Add(new Double2[] { triangle[1].Origin, triangle[0].Origin, triangle[2].Origin });
                else
                    mesh.Add(new Double2[] { triangle[0].Origin, triangle[1].Origin, triangle[2].Origin });
            }

            return mesh;
        }

        /// <summary>
        /// Array overload: copies each hole into a list and delegates. Unlike the list overload,
        /// holes must not be null here, because holes.Length is read.
        /// </summary>
        public int[] CreateMesh(Double2[] polygon, Double2[][] holes)
        {
            var holesList = new List<List<Double2>>();
            for (var i = 0; i < holes.Length; i++)
            {
                var holeNew = new List<Double2>();
                for (var j = 0; j < holes[i].Length; j++)
                    holeNew.Add(holes[i][j]);
                holesList.Add(holeNew);
            }

            return CreateMesh(
                new List<Double2>(polygon),
                holesList);
        }

        /// <summary>
        /// Returns a flat index buffer with three entries per triangle. Indices come from
        /// AddPolygon's running counter, so they point into the outer ring followed by each hole in
        /// order. For example, an outer ring of 4 points uses 0-3 and a following 3-point hole uses
        /// 4-6. Reversing a ring does not change these numbers.
        /// </summary>
        public int[] CreateMesh(List<Double2> polygon, List<List<Double2>> holes)
        {
            _outerCW = false;
            // produce monotone polygons
            var monotonePolygons = MakeMonotone(polygon, holes);
            // assume polygon is monotone -> proceed to triangulation
            var monotones = ExtractPolygons(monotonePolygons);
            var triangles = new List<List<HalfEdge2D>>();
            foreach (var monotone in monotones)
            {
                // triangulate each monotone polygon
                TriangulateMonotone(monotone);
                triangles.AddRange(ExtractPolygons(monotone));
            }

            var mesh = new int[triangles.Count * 3];
            var iMesh = 0;
            foreach (var triangle in triangles)
            {
                if (triangle.Count != 3)
                {
                    DumpPolygon(polygon, holes, false);
                }

                if (_outerCW)
                {
                    mesh[iMesh++] = triangle[1].Index;
                    mesh[iMesh++] = triangle[0].Index;
                    mesh[iMesh++] = triangle[2].Index;
                }
                else
                {
                    mesh[iMesh++] = triangle[0].Index;
                    mesh[iMesh++] = triangle[1].Index;
                    mesh[iMesh++] = triangle[2].Index;
                }
            }

            return mesh;
        }

        /// <summary>
        /// Sweep order puts larger Y first and breaks ties by smaller X. For example, (0,5) sorts
        /// before (0,3), and (1,2) before (3,2). Below uses the same order, so Below(p, q) means p
        /// comes after q in the sweep.
        /// </summary>
        static int CompareSweep(HalfEdge2D a, HalfEdge2D b)
        {
            var result = a.Y.CompareTo(b.Y);

            if (a.Y == b.Y)
                return a.X.CompareTo(b.X);
            else
                return -result;
        }

        /// <summary>
        /// Triangulates one y-monotone face in place by adding diagonals. After sorting, the two
        /// neighbours of the topmost vertex seed the two chains, with SPLIT_VERTEX and START_VERTEX
        /// reused as chain labels. CheckChain then spreads those labels downward. The stack holds
        /// vertices still waiting for diagonals. Diagonals are only collected during the walk and
        /// inserted at the end, so the Next/Prev links the walk reads stay unchanged.
        /// </summary>
        void TriangulateMonotone(List<HalfEdge2D> monotonePolygon)
        {
            monotonePolygon.Sort(CompareSweep);
            int n = monotonePolygon.Count;
            // Clears the classification left by earlier stages; here REGULAR_VERTEX means the
            // vertex has no chain label yet.
            foreach (var monotone in monotonePolygon)
                monotone.Touched = VertexType.REGULAR_VERTEX;

            monotonePolygon[0].Next.Touched = VertexType.SPLIT_VERTEX;
            monotonePolygon[0].Prev.Touched = VertexType.START_VERTEX;

            CheckChain(monotonePolygon[1]);

            List<HalfEdge2D[]> diagonals = new List<HalfEdge2D[]>();
            Stack<HalfEdge2D> stack = new Stack<HalfEdge2D>();

            stack.Push(monotonePolygon[0]);
            stack.Push(monotonePolygon[1]);

            for (int j = 2; j < n - 1; j++)
            {
                CheckChain(monotonePolygon[j]);
                // The current vertex lies on the opposite chain from the stack top. Every stacked
                // vertex except the bottom one gets a diagonal to it, and the bottom one is popped
                // without a diagonal.
                if (monotonePolygon[j].Touched != stack.Peek().Touched)
                {
                    while (stack.Count > 1)
                    {
                        diagonals.Add(new HalfEdge2D[] { monotonePolygon[j], stack.Pop() });
                    }
                    stack.Pop();
                    // The previous vertex and the current one start the new stack.
                    stack.Push(monotonePolygon[j - 1]);
                    stack.Push(monotonePolygon[j]);
                }
                else
                {
                    // Same chain: pop the top vertex, then keep popping while the triangle it
                    // forms with the current vertex passes the angle test, adding a diagonal for
                    // each pop.
                    var lastVert = stack.Pop();
                    bool wasST = true;
                    while (wasST && stack.Count > 0)
                    {
                        wasST = false;
                        // This is the angle at the current vertex from the direction to lastVert
                        // round to the direction to the next stacked vertex, in [0, 2π). The
                        // START_VERTEX chain pops when it is at most π, the SPLIT_VERTEX chain
                        // when it is above π. An angle of exactly 0 ends the loop.
                        var angle = GetAngle(monotonePolygon[j].Origin, lastVert.Origin, stack.Peek().Origin);
                        if (angle != 0)
                        {
                            // angle can be reflex (=> concave vertex)
                            if (angle <= Math.PI && monotonePolygon[j].Touched == VertexType.START_VERTEX
                                || angle > Math.PI && monotonePolygon[j].Touched == VertexType.SPLIT_VERTEX)
                            {
                                lastVert = stack.Pop();
                                diagonals.Add(new HalfEdge2D[] { monotonePolygon[j], lastVert });
                                wasST = true;
                            }
                        }
                    }
                    // The last popped vertex goes back on the stack under the current one, since
                    // both may still receive diagonals from later vertices.
                    stack.Push(lastVert);
                    stack.Push(monotonePolygon[j]);
                }
            }

            // The final vertex closes the face: the top entry is dropped, and every remaining
            // entry except the bottom one gets a diagonal to it.
            stack.Pop();
            while (stack.Count > 1)
            {
                diagonals.Add(new HalfEdge2D[] { monotonePolygon[n - 1], stack.Pop() });
            }

            foreach (var diag in diagonals)
            {
                InsertDiagonal(diag[0], diag[1], monotonePolygon);
            }
        }

        /// <summary>
        /// Builds the half-edge list for the outer ring and holes, classifies each vertex, and
        /// visits the vertices in CompareSweep order. T is the status list of edges crossing the
        /// sweep line, and each edge carries a Helper vertex. The handlers record the diagonals
        /// that remove split and merge vertices. Diagonals are inserted only after the sweep,
        /// because the handlers read edge.Prev and InsertDiagonal rewires it. Any exception is
        /// passed to DumpPolygon with the inputs and rethrown.
        /// </summary>
        List<HalfEdge2D> MakeMonotone(List<Double2> p, List<List<Double2>> holes)
        {
            int currIndex = 0;

            var D = new List<HalfEdge2D>();

            // The outer ring goes first, so its vertices take indices 0..n-1. A null holes list is
            // accepted here.
            AddPolygon(D, p, ref currIndex, true);
            if (holes != null)
                for (int i = 0; i < holes.Count; i++)
                    AddPolygon(D, holes[i], ref currIndex, false);
            ClasifyVertices(D);

            D.Sort(CompareSweep);

            List<HalfEdge2D> T = new List<HalfEdge2D>();
            List<HalfEdge2D[]> diagonals = new List<HalfEdge2D[]>();

            try
            {
                for (int i = 0; i < D.Count; i++)
                {
                    var current = D[i];
                    switch (current.Touched)
                    {
                        case VertexType.START_VERTEX:
                            HandleStartVertex(current, T, diagonals);
                            break;
                        case VertexType.END_VERTEX:
                            HandleEndVertex(current, T, diagonals);
                            break;
                        case VertexType.MERGE_VERTEX:
                            HandleMergeVertex(current, T, diagonals);
                            break;
                        case VertexType.REGULAR_VERTEX:
                            HandleRegularVertex(current, T, diagonals);
                            break;
                        case VertexType.SPLIT_VERTEX:
                            HandleSplitVertex(current, T, diagonals);
                            break;
                    }
                }

                foreach (var diag in diagonals)
                    InsertDiagonal(diag[0], diag[1], D);

                D.Sort(CompareSweep);
            }
            catch (Exception)
            {
                DumpPolygon(p, holes, true);
                throw;
            }
            return D;
        }

        /// <summary>
        /// A start vertex opens a new region: its outgoing edge enters the status list and is its
        /// own helper.
        /// </summary>
        void HandleStartVertex(
            HalfEdge2D edge,
            List<HalfEdge2D> T,
            List<HalfEdge2D[]> D)
        {
            T.Add(edge);
            edge.Helper = edge;
        }

        /// <summary>
        /// The incoming edge (edge.Prev) leaves the status list here. If that edge's helper is a
        /// merge vertex, the helper is first connected to this vertex.
        /// </summary>
        void HandleEndVertex(
            HalfEdge2D edge,
            List<HalfEdge2D> T,
            List<HalfEdge2D[]> D)
        {
            var helper = edge.Prev.Helper;
            if (helper.Touched == VertexType.MERGE_VERTEX)
                D.Add(new HalfEdge2D[] { edge, helper });

            T.Remove(edge.Prev);
        }

        /// <summary>
        /// Connects a split vertex to the helper of the nearest status edge to its left. It then
        /// becomes that edge's helper and adds its own outgoing edge to T. With no edge to its
        /// left, nothing is recorded and its edge is not added to T.
        /// </summary>
        void HandleSplitVertex(
            HalfEdge2D edge,
            List<HalfEdge2D> T,
            List<HalfEdge2D[]> D)
        {
            var tDirectlyLeft = DirectlyLeftOf(T, edge.Origin);

            if (tDirectlyLeft != null)
            {
                D.Add(new HalfEdge2D[] { edge, tDirectlyLeft.Helper });
                tDirectlyLeft.Helper = edge;
                T.Add(edge);
                edge.Helper = edge;
            }
        }

        /// <summary>
        /// Retires the incoming edge as an end vertex would, then becomes the helper of the edge to
        /// its left so a later vertex can connect back to it. Merge helpers found on either side
        /// get a diagonal to this vertex.
        /// </summary>
        void HandleMergeVertex(HalfEdge2D edge, List<HalfEdge2D> T, List<HalfEdge2D[]> D)
        {
            var helper = edge.Prev.Helper;

            if (helper.Touched == VertexType.MERGE_VERTEX)
                D.Add(new HalfEdge2D[] { edge, helper });
            T.Remove(edge.Prev);

            var tDirectlyLeft = DirectlyLeftOf(T, edge.Origin);

            if (tDirectlyLeft.Helper.Touched == VertexType.MERGE_VERTEX)
                D.Add(new HalfEdge2D[] { edge, tDirectlyLeft.Helper });

            tDirectlyLeft.Helper = edge;
        }

        /// <summary>
        /// There are two cases, by the direction of the boundary. When the previous vertex is
        /// earlier in the sweep, the outgoing edge replaces the incoming one in T. Otherwise the
        /// vertex becomes the helper of the status edge to its left. In both cases a merge helper
        /// found on the way gets a diagonal.
        /// </summary>
        void HandleRegularVertex(HalfEdge2D edge, List<HalfEdge2D> T, List<HalfEdge2D[]> D)
        {
            if (LeftOfInterior(edge))
            {
                var helper = edge.Prev.Helper;

                if (helper.Touched == VertexType.MERGE_VERTEX)
                    D.Add(new HalfEdge2D[] { edge, helper });
                T.Remove(edge.Prev);
                T.Add(edge);
                edge.Helper = edge;
            }
            else
            {
                var tDirectlyLeft = DirectlyLeftOf(T, edge.Origin);
                if (tDirectlyLeft.Helper.Touched == VertexType.MERGE_VERTEX)
                    D.Add(new HalfEdge2D[] { edge, tDirectlyLeft.Helper });
                tDirectlyLeft.Helper = edge;
            }
        }

        /// <summary>
        /// Wraps each point in a half-edge numbered from the shared running index, then fixes
        /// orientation. The outer ring is reversed when its Area is positive, and a hole when its
        /// Area is not positive, so the outer ring and the holes end up with opposite signs.
        /// Numbers are assigned before any reversal, so each vertex keeps its input index.
        /// </summary>
        void AddPolygon(List<HalfEdge2D> p, List<Double2> added, ref int index, bool isOuter)
        {
            List<HalfEdge2D> half = new List<HalfEdge2D>();
            for (var i = 0; i < added.Count; i++)
                half.Add(new HalfEdge2D(added[i], index++));

            if (isOuter)
                if (IsCounterClockWise(half))
                {
                    _outerCW = true;
                    half = InvertPolygonOrder(half);
                }

            if (isOuter == false && !IsCounterClockWise(half))
                half = InvertPolygonOrder(half);

            for (int i = 0; i < added.Count; i++)
            {
                var a = half[i];
                // Cyclic links: with 4 points, i = 0 gets Prev at 3 and Next at 1, and i = 3 gets
                // Next at 0.
                a.Prev = half[(i + added.Count - 1) % added.Count];
                a.Next = half[(i + 1) % added.Count];
            }

            p.AddRange(half);
        }

        /// <summary>
        /// Labels each vertex from its neighbours' sweep positions and from the angle between the
        /// direction to Next and the direction to Prev. When both neighbours are later in the
        /// sweep, the vertex is START below π and SPLIT otherwise. When both are earlier, it is END
        /// below π and MERGE otherwise. One neighbour on each side makes it REGULAR.
        /// </summary>
        void ClasifyVertices(List<HalfEdge2D> p)
        {
            for (int i = 0; i < p.Count; i++)
            {
                var current = p[i];
                var origin = current.Origin;
                var next = current.Next.Origin;
                var prev = current.Prev.Origin;
                var a = next - origin;
                var b = prev - origin;
                // The difference is wrapped into [0, 2π). For example, Next at (1,-1) gives 7π/4
                // and Prev at (-1,-1) gives 5π/4. The difference -π/2 wraps to 3π/2, so with both
                // neighbours below, the vertex is SPLIT.
                var angle = PolarAngleComponenet(b) - PolarAngleComponenet(a);
                if (angle < 0)
                    angle += 2 * Math.PI;

                current.Touched = VertexType.REGULAR_VERTEX;
                if (Below(prev, origin) && Below(next, origin))
                {
                    if (angle < Math.PI)
                        current.Touched = VertexType.START_VERTEX;
                    else
                        current.Touched = VertexType.SPLIT_VERTEX;
                }
                if (!Below(prev, origin) && !Below(next, origin))
                {
                    if (angle < Math.PI)
                        current.Touched = VertexType.END_VERTEX;
                    else
                        current.Touched = VertexType.MERGE_VERTEX;
                }
            }
        }

        /// <summary>
        /// Returns the vector's angle turning from +X towards +Y, in [0, 2π). For example, (-1,-1)
        /// gives π/4 + π = 5π/4, and (1,-1) gives -π/4 + 2π = 7π/4. When X = 0 it returns π/2 if Y
        /// &gt; 0 and 3π/2 otherwise, including for the zero vector.
        /// </summary>
        double PolarAngleComponenet(Double2 vec)
        {
            if (vec.X > 0)
            {
                if (vec.Y >= 0)
                    return Math.Atan(vec.Y / vec.X);
                else
                    return Math.Atan(vec.Y / vec.X) + 2 * Math.PI;
            }
            if (vec.X < 0)
                return Math.Atan(vec.Y / vec.X) + Math.PI;
            if (vec.Y > 0)
                return Math.PI / 2;
            return 3 * Math.PI / 2;
        }

        /// <summary>
        /// Returns each face by following Next from an unvisited half-edge until it comes back to
        /// the start. Touched serves as the visited mark (START_VERTEX means visited), which wipes
        /// earlier vertex classes. Twin is cleared on each listed half-edge, so FindAllVertexEdges
        /// later sees only diagonals inserted after this call.
        /// </summary>
        List<List<HalfEdge2D>> ExtractPolygons(List<HalfEdge2D> halfEdgeMesh)
        {
            foreach (var half in halfEdgeMesh)
                half.Touched = VertexType.UNDEFINED;

            var polys = new List<List<HalfEdge2D>>();

            foreach (var half in halfEdgeMesh)
            {
                half.Twin = null;
                if (half.Touched == VertexType.UNDEFINED)
                {
                    var current = half;
                    current.Touched = VertexType.START_VERTEX;
                    var poly = new List<HalfEdge2D>();
                    poly.Add(current);
                    var next = current;

                    while (current != next.Next)
                    {
                        next = next.Next;
                        next.Touched = VertexType.START_VERTEX;
                        poly.Add(next);
                    }

                    // don't report small holes
                    if (poly.Count > 2 && Math.Abs(Area(poly)) > 0.00001)
                        polys.Add(poly);
                }
            }

            return polys;
        }

        /// <summary>
        /// Gives an unlabelled vertex the chain label of a labelled neighbour. When both neighbours
        /// are labelled, it copies the one earlier in the sweep: Prev when Next is below Prev,
        /// otherwise Next.
        /// </summary>
        void CheckChain(HalfEdge2D v)
        {
            if (v.Touched != VertexType.REGULAR_VERTEX)
                return;
            if (v.Next.Touched != VertexType.REGULAR_VERTEX && v.Prev.Touched != VertexType.REGULAR_VERTEX)
            {
                if (Below(v.Next.Origin, v.Prev.Origin))
                    v.Touched = v.Prev.Touched;
                else
                    v.Touched = v.Next.Touched;
                return;
            }
            if (v.Next.Touched != VertexType.REGULAR_VERTEX)
            {
                v.Touched = v.Next.Touched;
                return;
            }
            if (v.Prev.Touched != VertexType.REGULAR_VERTEX)
                v.Touched = v.Prev.Touched;
        }

        /// <summary>
        /// Splices a pair of twin half-edges between the two vertices, splitting one face into two.
        /// A vertex may already have several outgoing half-edges from earlier diagonals. In that
        /// case the code picks the one with the smallest GetAngle between its Next direction and
        /// the direction to the other vertex.
        /// </summary>
        void InsertDiagonal(HalfEdge2D dia1, HalfEdge2D dia2, List<HalfEdge2D> D)
        {
            var v1Edges = FindAllVertexEdges(dia1);
            var v2Edges = FindAllVertexEdges(dia2);

            // find better cut if multiple cuts can be made
            if (v1Edges.Count != 1)
            {
                double maxAngle = 2 * Math.PI;
                foreach (var v1Edge in v1Edges)
                {
                    // angle between ray(v1Edge.Next.Origin, v1co) && r_(v1co,v2co)
                    var angle = GetAngle(dia1.Origin, v1Edge.Next.Origin, dia2.Origin);

                    if (angle < maxAngle)
                    {
                        dia1 = v1Edge;
                        maxAngle = angle;
                    }
                }
            }

            // find better cut if multiple cuts can be made
            if (v2Edges.Count != 1)
            {
                double maxAngle = 2 * Math.PI;
                foreach (var v2Edge in v2Edges)
                {
                    // angle between ray(v2Edge.Next.Origin, v2co) && r_(v2co,v1co)
                    var angle = GetAngle(dia2.Origin, v2Edge.Next.Origin, dia1.Origin);

                    if (angle < maxAngle)
                    {
                        dia2 = v2Edge;
                        maxAngle = angle;
                    }
                }
            }

            // addedEdge1 runs from dia1's vertex to dia2's, and addedEdge2 runs back. Afterwards
            // one face reads dia1.Prev, addedEdge1, dia2, … and the other reads dia2.Prev,
            // addedEdge2, dia1, ….
            HalfEdge2D addedEdge1 = new HalfEdge2D(dia1.Origin, dia1.Index);
            addedEdge1.Prev = dia1.Prev;
            addedEdge1.Next = dia2;
            HalfEdge2D addedEdge2 = new HalfEdge2D(dia2.Origin, dia2.Index);
            addedEdge2.Prev = dia2.Prev;
            addedEdge2.Next = dia1;
            addedEdge1.Twin = addedEdge2;
            addedEdge2.Twin = addedEdge1;
            // Order matters here: each old predecessor's Next must be rewritten before that
            // vertex's Prev is replaced, or the predecessor could no longer be reached.
            dia2.Prev.Next = addedEdge2;
            dia2.Prev = addedEdge1;
            dia1.Prev.Next = addedEdge1;
            dia1.Prev = addedEdge2;

            D.Add(addedEdge1);
            D.Add(addedEdge2);
        }

        /// <summary>
        /// Collects the outgoing half-edges at the same vertex by stepping across twins. Prev.Twin
        /// starts where Prev ends, which is this vertex. The walk turns one way until it meets a
        /// half-edge without a twin or returns to the start. If the ring did not close, it turns
        /// the other way from the start via Twin.Next.
        /// </summary>
        List<HalfEdge2D> FindAllVertexEdges(HalfEdge2D vertexEdge)
        {
            var edges = new List<HalfEdge2D> { vertexEdge };
            var v1cur = vertexEdge;
            while (v1cur.Prev != null && v1cur.Prev.Twin != null && v1cur.Prev.Twin != vertexEdge)
            {
                v1cur = v1cur.Prev.Twin;
                edges.Add(v1cur);
            }

            if (v1cur.Prev.Twin != vertexEdge)
            {
                v1cur = vertexEdge;
                while (v1cur.Twin != null && v1cur.Twin.Next != null && v1cur.Twin.Next != vertexEdge)
                {
                    v1cur = v1cur.Twin.Next;
                    edges.Add(v1cur);
                }
            }
            return edges;
        }

        /// <summary>
        /// Finds the status edge whose crossing with the horizontal line through p lies at or left
        /// of p and nearest to it; returns null when none qualifies. The straddle test uses Below,
        /// so an endpoint at p's height counts on one side only. Example: edge (0,0)-(0,10) with p
        /// = (3,5) gives l = 0.5, crossing (0,5) and distance 3.
        /// </summary>
        HalfEdge2D DirectlyLeftOf(List<HalfEdge2D> T, Double2 p)
        {
            double closestDist = double.MaxValue;
            HalfEdge2D closest = null;
            for (int i = 0; i < T.Count; i++)
            {
                var p0 = T[i].Origin;
                var p1 = T[i].Next.Origin;

                if ((Below(p, p0) && !Below(p, p1)) || (Below(p, p1) && !Below(p, p0)))
                {
                    var pEdge = p1 - p0;
                    var l = (p.Y - p0.Y) / pEdge.Y;
                    var intersection = p0 + pEdge * l;
                    if (intersection.X <= p.X)
                    {
                        var dist = p.X - intersection.X; // imprecision in intersection test creates problems when dist is too small
                        if (dist < closestDist)
                        {
                            closestDist = dist;
                            closest = T[i];
                        }
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// Returns true when the previous vertex comes earlier in CompareSweep order, that is, when
        /// the boundary runs downward through this vertex.
        /// </summary>
        bool LeftOfInterior(HalfEdge2D edge)
        {
            var v = edge.Origin;
            var vprev = edge.Prev.Origin;
            if (vprev.Y > v.Y)
                return true;
            if (vprev.Y == v.Y && vprev.X < v.X)
                return true;
            return false;
        }

        List<HalfEdge2D> InvertPolygonOrder(List<HalfEdge2D> polygon)
        {
            var items = new List<HalfEdge2D>();
            for (int i = polygon.Count - 1; i >= 0; i--)
                items.Add(polygon[i]);
            return items;
        }

        List<Double2> InvertPolygonOrder(List<Double2> polygon)
        {
            var items = new List<Double2>();
            for (int i = polygon.Count - 1; i >= 0; i--)
                items.Add(polygon[i]);
            return items;
        }

        bool IsCounterClockWise(List<HalfEdge2D> p)
        {
            if (Area(p) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Signed area with terms x[i+1]*y[i] - x[i]*y[i+1]. The square (0,0),(1,0),(1,1),(0,1)
        /// sums to -2 and gives -1, so IsCounterClockWise returns false for it.
        /// </summary>
        double Area(List<HalfEdge2D> p)
        {
            double sum = 0;
            for (int i = 0; i < p.Count; i++)
            {
                sum += p[(i + 1) % p.Count].X * p[i].Y - p[i].X * p[(i + 1) % p.Count].Y;
            }
            return 0.5 * sum;
        }


        bool IsCounterClockWise(List<Double2> p)
        {
            if (Area(p) > 0)
                return true;
            return false;
        }

        double Area(List<Double2> p)
        {
            double sum = 0;
            for (int i = 0; i < p.Count; i++)
            {
                sum += p[(i + 1) % p.Count].X * p[i].Y - p[i].X * p[(i + 1) % p.Count].Y;
            }
            return 0.5 * sum;
        }

        bool Below(Double2 p1, Double2 p2)
        {
            return p1.Y < p2.Y || (p1.Y == p2.Y && p1.X > p2.X);
        }

        /// <summary>
        /// Returns the angle at edge0 between the directions to edge2 and edge1. Acos yields a
        /// value in [0, π]. When Double2.Cross of the two directions is positive, 2π - angle is
        /// returned instead, so the full range is [0, 2π).
        /// </summary>
        double GetAngle(Double2 edge0, Double2 edge1, Double2 edge2)
        {
            var dir1 = Double2.Normalize(edge2 - edge0);
            var dir0 = Double2.Normalize(edge1 - edge0);

            var angle = Math.Acos(Double2.Dot(dir1, dir0));
            var crossZ = Double2.Cross(dir1, dir0);
            if (crossZ > 0)
                angle = 2 * Math.PI - angle;

            return angle;
        }
    }
}
