/*
 * Holds a point list with a running bounding box and answers area, perimeter, point-in-polygon and
 * overlap queries. AddPoint keeps the list and the box in step. The overlap tests combine a
 * bounding-box reject with edge-crossing and containment checks. Polygons can also be read from
 * XML Double2 elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RalsaRo.Geometry2D
{
    public class SimplePolygon2D
    {
        public List<Double2> Points
        {
            get { return _points; }
            private set { _points = value; }
        }

        public AABS BoundingBox
        {
            get { return _bbox; }
            private set { _bbox = value; }
        }

        public SimplePolygon2D(List<Double2> points)
        {
            Points = points;
            foreach (var v in points)
            {
                BoundingBox.Update(v);
            }
        }

        public SimplePolygon2D()
        { }

        /// <summary>
        /// Returns the plain average of the vertices, not the area centroid. An empty list gives
        /// NaN from 0/0.
        /// </summary>
        public Double2 Centroid()
        {
            var avg = new Double2(0, 0);
            foreach (var p in Points)
            {
                avg.X += p.X;
                avg.Y += p.Y;
            }

            avg.X /= Points.Count();
            avg.Y /= Points.Count();
            return avg;
        }

        /// <summary>
        /// Absolute shoelace area, so orientation does not matter; fewer than three points give 0,
        /// because the terms cancel.
        /// </summary>
        public double Area
        {
            get
            {
                double sum = 0;
                for (int i = 0; i < Points.Count; i++)
                {
                    sum += Points[(i + 1) % Points.Count].X * Points[i].Y - Points[i].X * Points[(i + 1) % Points.Count].Y;
                }
                return Math.Abs(0.5 * sum);
            }
        }

        /// <summary>
        /// Includes the closing edge from the last point back to the first.
        /// </summary>
        public double Circumference()
        {
            double dist = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                dist += Points[(i + 1) % Points.Count].Dist(Points[i]);
            }
            return dist;
        }

        public void AddPoint(Double2 p)
        {
            _points.Add(p);
            _bbox.Update(p);
        }

        private List<Double2> _points = new List<Double2>();
        private AABS _bbox = new AABS();

        bool OldContainsPoint(Double2 point)
        {
            if (Points.Count <= 2)
                return false;

            bool oddNodes = false;
            var p0 = Points[Points.Count - 1];
            var p1 = Points[0];

            var y1gt = p0.Y >= point.Y;
            for (int i = 1; i < Points.Count; i++)
            {
                var y2gt = p1.Y >= point.Y;
                if (y1gt != y2gt)
                {
                    if (((p1.Y - point.Y) * (p0.X - p1.X) >= (p1.X - point.X) * (p0.Y - p1.Y)) == y2gt)
                        oddNodes = !oddNodes;
                }
                y1gt = y2gt;
                p0 = p1;
                p1 = Points[i];
            }

            return oddNodes;
        }

        /// <summary>
        /// Even-odd test with an upward vertical ray. It toggles for each edge whose X span holds
        /// p.X and whose line passes above p. The span is half-open, so a shared vertex counts
        /// once. For the unit square and p = (0.5,0.5), only the top edge toggles, so the result is
        /// true.
        /// </summary>
        public bool ContainsPoint(Double2 p)
        {
            if (Points.Count < 3) return false;
            var inside = false;
            var oldPoint = new Double2(Points[Points.Count - 1].X, Points[Points.Count - 1].Y);

            for (int i = 0; i < Points.Count; i++)
            {
                var newPoint = new Double2(Points[i].X, Points[i].Y);
                Double2 p1, p2;

                if (newPoint.X > oldPoint.X)
                {
                    p1 = oldPoint;
                    p2 = newPoint;
                }
                else
                {
                    p1 = newPoint;
                    p2 = oldPoint;
                }

                if ((newPoint.X < p.X) == (p.X <= oldPoint.X)
                    && (p.Y - p1.Y) * (p2.X - p1.X)
                    < (p2.Y - p1.Y) * (p.X - p1.X))
                {
                    inside = !inside;
                }

                oldPoint = newPoint;
            }

            return inside;
        }

        /// <summary>
        /// Returns 0 when any edge pair crosses according to LineSegmentLineSegmentIntersection, or
        /// when poly contains this polygon's first point. Returns 1 when this polygon contains a
        /// vertex of poly, and -1 otherwise. Edges on both sides are taken cyclically, including
        /// each closing edge.
        /// </summary>
        public int IntersectsPolygon(SimplePolygon2D poly)
        {
            for (var i = 0; i < _points.Count; i++)
            {
                var a1 = _points[i];
                var a2 = _points[(i + 1) % _points.Count];
                for (var j = 0; j < poly.Points.Count; j++)
                {
                    var b1 = poly.Points[j];
                    var b2 = poly.Points[(j + 1) % poly.Points.Count];

                    var intersection = LineSegmentLineSegmentIntersection(a1, a2, b1, b2);
                    if (intersection != null)
                        return 0;
                }
            }

            foreach (var p in Points)
                if (poly.ContainsPoint(Points[0]))
                    return 0;
            foreach (var p in poly.Points)
                if (ContainsPoint(p))
                    return 1;
            return -1;
        }

        /// <summary>
        /// Returns -1 at once when the bounding boxes don't overlap. Otherwise it tests the box as
        /// a four-corner polygon, so a result of 1 means a box corner lies inside this polygon.
        /// </summary>
        public int Intersects(AABS aabs)
        {
            if (_bbox.Intersects(aabs) == false) return -1;
            var poly = new SimplePolygon2D();
            poly.AddPoint(aabs.Min);
            poly.AddPoint(new Double2(aabs.Min.X, aabs.Max.Y));
            poly.AddPoint(aabs.Max);
            poly.AddPoint(new Double2(aabs.Max.X, aabs.Min.Y));
            return IntersectsPolygon(poly);
        }

        /// <summary>
        /// Returns the intersection point if the segments intersect, otherwise null.
        /// </summary>
        public static Double2? LineSegmentLineSegmentIntersection(
            Double2 a1, Double2 a2, Double2 b1, Double2 b2)
        {
            var a = a2 - a1;
            var b = b2 - b1;
            var c = b1 - a1;

            var epsilon = 0.00002;

            // aTr, bTr and denTr are 2D cross products; the crossing lies at parameter aTr/denTr
            // along b and bTr/denTr along a. Both must fall strictly inside by the epsilon margin,
            // which is measured in unscaled product units. So ends that only touch, and parallel
            // segments (denTr = 0), return null.
            var aTr = Double2.Dot(c, new Double2(-a.Y, a.X));
            var bTr = Double2.Dot(c, new Double2(-b.Y, b.X));
            var denTr = Double2.Dot(a, new Double2(-b.Y, b.X));
            if (denTr > 0)
            {
                if (aTr < 0 + epsilon || aTr + epsilon > denTr) return null;
                if (bTr < 0 + epsilon || bTr + epsilon > denTr) return null;
            }
            else
            {
                if (aTr + epsilon > 0 || aTr < denTr + epsilon) return null;
                if (bTr + epsilon > 0 || bTr < denTr + epsilon) return null;
            }

            // Example: a from (0,0) to (2,0) and b from (1,-1) to (1,1) give aTr = -2, bTr = -2
            // and denTr = -4, so t0 = 0.5 and the result is (1,0).
            var t0 = aTr / denTr;

            return (b1 + (b2 - b1) * t0);
        }

        /// <summary>
        /// Reads the x and y attributes of each child Double2 element, joins them with a space and
        /// passes them to Double2.Parse. A missing attribute throws NullReferenceException from
        /// .Value.
        /// </summary>
        public static SimplePolygon2D CreateFromXML(XElement polygonXML)
        {
            var poly = new SimplePolygon2D();
            foreach (var pointXml in polygonXML.Elements("Double2"))
            {
                var p = Double2.Parse(
                    pointXml.Attribute("x").Value + " " +
                    pointXml.Attribute("y").Value);
                poly.AddPoint(p);
            }
            return poly;
        }
    }
}
