// Stands in for LibTessDotNet's Tess (LibTessDotNet is not served by any registry here): a small tessellator of its
// own. The contours (simple, not crossing one another) are projected on the plane of their normal, nested by the
// even-odd rule, each hole is bridged into the contour around it, and the result is cut into triangles by ear
// clipping. Triangles turn the same way as the contours around the normal; with polySize > 3 each triangle is one
// element padded with -1. No vertices are created, so the combine callback is never needed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibTessDotNet
{
    public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);

    public class Tess
    {
        private readonly List<ContourVertex[]> _contours = new List<ContourVertex[]>();

        public ContourVertex[] Vertices { get; private set; }
        public int[] Elements { get; private set; }
        public int ElementCount { get; private set; }

        private class Node
        {
            public double X, Y;
            public int Index;
            public Node Prev, Next;
        }

        private class Ring
        {
            public List<Node> Nodes;
            public double Area;
            public Ring Parent;
            public int Depth;
            public List<Ring> Holes = new List<Ring>();
        }

        public void AddContour(ContourVertex[] vertices)
        {
            _contours.Add(vertices);
        }

        /// <summary>
        /// windingRule, elementType and combineCallback are ignored here: the fill always follows
        /// nesting depth, which matches even-odd only for contours that do not cross, and no
        /// callback is made. LibTessDotNet fills by the rule it is given and calls combineCallback
        /// for each vertex it creates where edges cross.
        /// </summary>
        public void Tessellate(WindingRule windingRule, ElementType elementType, int polySize, CombineCallback combineCallback)
        {
            // Vertices holds every input vertex, in the order the contours were added, so Elements
            // index the contours joined end to end, duplicates and unused points included.
            // LibTessDotNet lists only the vertices of its output mesh and numbers them itself.
            Vertices = _contours.SelectMany(c => c).ToArray();
            var triangles = new List<int>();
            var rings = Project();
            foreach (var ring in rings)
            {
                ring.Depth = rings.Count(r => r != ring && Contains(r, ring.Nodes[0]));
                ring.Parent = rings.Where(r => r != ring && Contains(r, ring.Nodes[0])).OrderBy(r => Math.Abs(r.Area)).FirstOrDefault();
            }
            foreach (var ring in rings.Where(r => r.Depth % 2 == 1 && r.Parent != null))
                ring.Parent.Holes.Add(ring);
            foreach (var outer in rings.Where(r => r.Depth % 2 == 0))
                Clip(Bridge(outer), triangles);

            ElementCount = triangles.Count / 3;
            // LibTessDotNet merges triangles into convex polygons of up to polySize corners when
            // polySize is above 3. In this stub each element stays one triangle, padded with -1.
            Elements = new int[ElementCount * polySize];
            for (int i = 0; i < ElementCount; i++)
                for (int j = 0; j < polySize; j++)
                    Elements[i * polySize + j] = j < 3 ? triangles[i * 3 + j] : -1;
        }

        // Rings in the plane across the largest component of the contours' normal, turned so that
        // counter-clockwise in the plane is counter-clockwise about the normal.
        private List<Ring> Project()
        {
            double nx = 0, ny = 0, nz = 0;
            foreach (var c in _contours)
                for (int i = 0; i < c.Length; i++)
                {
                    Vec3 a = c[i].Position, b = c[(i + 1) % c.Length].Position;
                    nx += (a.Y - b.Y) * (a.Z + b.Z);
                    ny += (a.Z - b.Z) * (a.X + b.X);
                    nz += (a.X - b.X) * (a.Y + b.Y);
                }
            int axis = Math.Abs(nx) > Math.Abs(ny) ? (Math.Abs(nx) > Math.Abs(nz) ? 0 : 2) : (Math.Abs(ny) > Math.Abs(nz) ? 1 : 2);
            double sign = (axis == 0 ? nx : axis == 1 ? ny : nz) < 0 ? -1 : 1;

            var rings = new List<Ring>();
            int offset = 0;
            foreach (var c in _contours)
            {
                var nodes = new List<Node>();
                for (int i = 0; i < c.Length; i++)
                {
                    Vec3 p = c[i].Position;
                    var n = axis == 2 ? new Node { X = p.X, Y = p.Y } : axis == 0 ? new Node { X = p.Y, Y = p.Z } : new Node { X = p.Z, Y = p.X };
                    n.X *= sign;
                    n.Index = offset + i;
                    if (nodes.Count == 0 || !Same(nodes[nodes.Count - 1], n))
                        nodes.Add(n);
                }
                offset += c.Length;
                if (nodes.Count > 1 && Same(nodes[0], nodes[nodes.Count - 1]))
                    nodes.RemoveAt(nodes.Count - 1);
                double area = 0;
                for (int i = 0; i < nodes.Count; i++)
                    area += Cross(Origin, nodes[i], nodes[(i + 1) % nodes.Count]) * 0.5;
                if (nodes.Count >= 3 && Math.Abs(area) > 1e-12)
                    rings.Add(new Ring { Nodes = nodes, Area = area });
            }
            return rings;
        }

        private static readonly Node Origin = new Node();

        private static bool Same(Node a, Node b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        // > 0 when a, b, c turn counter-clockwise.
        private static double Cross(Node a, Node b, Node c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool Contains(Ring ring, Node p)
        {
            bool inside = false;
            var n = ring.Nodes;
            for (int i = 0, j = n.Count - 1; i < n.Count; j = i++)
                if ((n[i].Y > p.Y) != (n[j].Y > p.Y) && p.X < (n[j].X - n[i].X) * (p.Y - n[i].Y) / (n[j].Y - n[i].Y) + n[i].X)
                    inside = !inside;
            return inside;
        }

        private static Node Link(List<Node> nodes, bool counterClockwise, double area)
        {
            if ((area > 0) != counterClockwise)
                nodes.Reverse();
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].Next = nodes[(i + 1) % nodes.Count];
                nodes[(i + 1) % nodes.Count].Prev = nodes[i];
            }
            return nodes[0];
        }

        private static IEnumerable<Node> Walk(Node start)
        {
            var n = start;
            do
            {
                yield return n;
                n = n.Next;
            } while (n != start);
        }

        // Whether the direction from n to p lies inside the polygon's corner at n.
        private static bool InCorner(Node n, Node p)
        {
            double ax = n.Next.X - n.X, ay = n.Next.Y - n.Y;
            Func<double, double, double> angle = (dx, dy) =>
            {
                double a = Math.Atan2(ax * dy - ay * dx, ax * dx + ay * dy);
                return a < 0 ? a + 2 * Math.PI : a;
            };
            double toP = angle(p.X - n.X, p.Y - n.Y);
            return toP > 0 && toP < angle(n.Prev.X - n.X, n.Prev.Y - n.Y);
        }

        private static bool InTriangle(Node a, Node b, Node c, Node p, bool strict)
        {
            double d1 = Cross(a, b, p), d2 = Cross(b, c, p), d3 = Cross(c, a, p);
            if (strict)
                return (d1 > 0 && d2 > 0 && d3 > 0) || (d1 < 0 && d2 < 0 && d3 < 0);
            return !((d1 < 0 || d2 < 0 || d3 < 0) && (d1 > 0 || d2 > 0 || d3 > 0));
        }

        // Joins the holes into the outer ring through a pair of bridge edges each, rightmost hole first.
        private static Node Bridge(Ring outer)
        {
            var start = Link(outer.Nodes, true, outer.Area);
            foreach (var hole in outer.Holes.OrderByDescending(h => h.Nodes.Max(n => n.X)))
            {
                Link(hole.Nodes, false, hole.Area);
                var m = hole.Nodes.OrderByDescending(n => n.X).First();

                Node hit = null;
                double hitX = double.MaxValue;
                foreach (var a in Walk(start))
                {
                    var b = a.Next;
                    if (a.Y <= m.Y && m.Y <= b.Y && a.Y < b.Y)
                    {
                        double x = a.X + (m.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                        if (x >= m.X && x < hitX)
                        {
                            hitX = x;
                            hit = a.Y == m.Y && a.X == x ? a : b.Y == m.Y && b.X == x ? b : a.X > b.X ? a : b;
                        }
                    }
                }
                if (hit == null)
                    continue;

                var i = new Node { X = hitX, Y = m.Y };
                Node p = hit;
                double bestAngle = double.MaxValue, bestDist = double.MaxValue;
                foreach (var n in Walk(start))
                {
                    if (n.X < m.X || !InTriangle(m, i, hit, n, false) || !InCorner(n, m))
                        continue;
                    double ang = Math.Atan2(Math.Abs(n.Y - m.Y), n.X - m.X);
                    double dist = (n.X - m.X) * (n.X - m.X) + (n.Y - m.Y) * (n.Y - m.Y);
                    if (ang < bestAngle || (ang == bestAngle && dist < bestDist))
                    {
                        bestAngle = ang;
                        bestDist = dist;
                        p = n;
                    }
                }

                var m2 = new Node { X = m.X, Y = m.Y, Index = m.Index };
                var p2 = new Node { X = p.X, Y = p.Y, Index = p.Index };
                Node pNext = p.Next, mPrev = m.Prev;
                p.Next = m; m.Prev = p;
                mPrev.Next = m2; m2.Prev = mPrev;
                m2.Next = p2; p2.Prev = m2;
                p2.Next = pNext; pNext.Prev = p2;
            }
            return start;
        }

        // Ear clipping of a counter-clockwise ring. Pass 0 takes ears with no other corner inside or on them,
        // pass 1 ears with none strictly inside, pass 2 any corner that is not reflex.
        private static void Clip(Node start, List<int> triangles)
        {
            int count = Walk(start).Count();
            var n = start;
            int pass = 0, tried = 0;
            while (count > 3 && pass < 3)
            {
                Node a = n.Prev, c = n.Next;
                double cross = Cross(a, n, c);
                bool ear = pass == 2 ? cross >= 0 : cross > 0 && !Walk(c.Next).TakeWhile(x => x != a).Any(x =>
                    !Same(x, a) && !Same(x, n) && !Same(x, c) && InTriangle(a, n, c, x, pass == 1));
                if (ear)
                {
                    if (cross > 0)
                        triangles.AddRange(new[] { a.Index, n.Index, c.Index });
                    a.Next = c;
                    c.Prev = a;
                    count--;
                    n = c;
                    pass = 0;
                    tried = 0;
                }
                else
                {
                    n = c;
                    if (++tried >= count)
                    {
                        pass++;
                        tried = 0;
                    }
                }
            }
            if (count == 3 && Cross(n.Prev, n, n.Next) > 0)
                triangles.AddRange(new[] { n.Prev.Index, n.Index, n.Next.Index });
        }
    }
}
