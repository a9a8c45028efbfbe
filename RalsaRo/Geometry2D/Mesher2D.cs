/*
 * Triangulates a simple polygon by ear clipping. CreateMesh(Double2[]) checks the signed area,
 * reverses the points when it is negative, and builds a circular linked list whose nodes keep each
 * point's index in the caller's array. The list-based CreateMesh then walks that list, cutting off
 * corners that turn the accepted way and contain no other point, and returns corner indices three
 * per triangle. points holds the working, possibly reversed copy that the inside tests and the
 * argument-free CalcArea and CalcWidthLength read.
 */
using System;
using System.Collections.Generic;

namespace RalsaRo.Geometry2D {
public class Mesher2D {
		/// <summary>
		/// Starting bounds for the min/max search in CalcWidthLength.
		/// </summary>
		public static float BIG = 1e+10f;
		
		public Mesher2D () {
		}
		
		public Double2[] points;
		PointList point_list; 
		
		/// <summary>
		/// s is where the line through p0 and p1 meets the infinite line through pa and pb, as a
		/// fraction from p0 (0) to p1 (1); lotDy is perpendicular to pb-pa. The pa-pb range is not
		/// checked. Parallel lines divide by zero, giving infinity or NaN, and so return false.
		/// </summary>
		bool LineLineIntersect (Double2 p0, Double2 p1, Double2 pa, Double2 pb) {
			Double2 dx = (p1 - p0);
			Double2 dy = (pb - pa);
			
			Double2 lotDy = new Double2(-dy.Y, dy.X);
			double s = (Double2.Dot(lotDy, p0) - Double2.Dot(lotDy, pa)) / Double2.Dot(lotDy, dx);
			
			if (s >= 0 && s <= 1) return true;
			return false;
		}
		/// <summary>
		/// True when the cross product of the normalized vectors p1-p0 and p2-p0 is below -0.00001,
		/// or below 0.00001 with includeedge, so near-collinear corners also count. A corner equal
		/// to p0 gives false.
		/// </summary>
		bool IsPositiveTriangle (Double2 p0, Double2 p1, Double2 p2, bool includeedge) {
			if (p2 == p0 || p1 == p0) return false;
			
			Double2 d0 = (p1 - p0);
			Double2 d1 = (p2 - p0);
			d0.Normalize();
			d1.Normalize();

			double d = Double2.Cross(d0, d1);
			
			if (includeedge) {
				if (d < 0.00001) return true;
			} else {
				if (d < -0.00001) return true;
			}
			
			return false;
		}
		/// <summary>
		/// The point is outside if any edge, taken in reverse together with the point, forms a
		/// positive triangle. With includeedge, points on or near an edge also count as outside.
		/// </summary>
		bool PointInsideTriangle (Double2 p0, Double2 p1, Double2 p2, Double2 point, bool includeedge) {
			if (IsPositiveTriangle(p1, p0, point, includeedge)) return false;
			if (IsPositiveTriangle(p2, p1, point, includeedge)) return false;
			if (IsPositiveTriangle(p0, p2, point, includeedge)) return false;
			
			return true;
		}
		/// <summary>
		/// Checks every point in points, skipping those equal by value to a corner.
		/// </summary>
		bool PointsInsideTriangle (Double2 p0, Double2 p1, Double2 p2, bool includeedge) {
			foreach (Double2 p in points) {
				if (p != p0 && p != p1 && p != p2 && PointInsideTriangle(p0, p1, p2, p, includeedge)) {
					return true;
				}
			}
			return false;
		}
		
		public void CalcWidthLength (out float width, out float length) {
			CalcWidthLength(points, out width, out length);
		}
		public void CalcWidthLength (Double2[] in_points, out float width, out float length) {
			try {
				Double2 min = new Double2(BIG, BIG);
				Double2 max = new Double2(-BIG, -BIG);
				
				for (int i = 0; i < in_points.Length; i++) {
					if (in_points[i].X < min.X) min.X = in_points[i].X;
					if (in_points[i].Y < min.Y) min.Y = in_points[i].Y;
					
					if (in_points[i].X > max.X) max.X = in_points[i].X;
					if (in_points[i].Y > max.Y) max.Y = in_points[i].Y;
				}
				
				width = (float)(max.X - min.X);
				length = (float)(max.Y - min.Y);
			} catch (Exception) {
				throw;
			}
		}

		public double CalcArea () {
			return Math.Abs(CalcArea(points));
		}
		/// <summary>
		/// Fan sum from in_points[0] over consecutive pairs. The result is a signed area whose sign
		/// depends on winding, and the array needs at least one point.
		/// </summary>
		public double CalcArea (Double2[] in_points) {
			// works for convex and concave polygons
			double area = 0;
			
			//arbitrary point
			Double2 axisPoint = in_points[0];
			for (int i = 1; i < in_points.Length - 1; i ++) {
				// get segment
				Double2 p1 = in_points[i];
				Double2 p2 = in_points[i + 1];
				area += Double2.Cross(p2 - axisPoint, p1 - axisPoint);
			}

			return area * 0.5;
		}
		
		/// <summary>
		/// The returned indices refer to positions in in_points even when the working copy is
		/// reversed.
		/// </summary>
		public int[] CreateMesh (Double2[] in_points) {
			if (CalcArea(in_points) < 0) {
				points = new Double2[in_points.Length];
				for (int i = in_points.Length - 1; i >= 0; i --) {
					points[i] = in_points[in_points.Length - 1 - i];
				}
				point_list = CreatePointList(points, true);
			} else {
				points = in_points;
				point_list = CreatePointList(in_points, false);
			}
			
			return CreateMesh(point_list);
		}
		
		/// <summary>
		/// reverse only relabels the indices: node i gets Length-1-i, its position before the
		/// reversal in CreateMesh. The last node links back to the root. At least two points are
		/// needed, because with one point newElement stays null.
		/// </summary>
		PointList CreatePointList (Double2[] points, bool reverse) {
			PointList root = new PointList();
			PointList element = root;
			PointList newElement = null;
			
			element.point = points[0];
			if (reverse) element.index = points.Length - 1;
			else element.index = 0;
			for (int i = 1; i < points.Length; i ++) {
				newElement = new PointList();
				if (reverse) newElement.index = points.Length - i - 1;
				else newElement.index = i;
				element.next_element = newElement;
				newElement.point = points[i];
				element = newElement;
			}
			newElement.next_element = root;
			
			return root;
		}
		
		/// <summary>
		/// At each node, the triangle formed by it and its next two nodes is an ear when it turns
		/// the accepted way and holds no other point; the middle node is then unlinked. The walk
		/// ends when two nodes remain or after 100 * points.Length steps. After 30 * points.Length
		/// steps, points lying on an edge no longer block an ear.
		/// </summary>
		int[] CreateMesh (PointList pl_root) {
			List<int> indices = new List<int>();
			PointList pl = pl_root;
			
			int maxIts = 0;
			while (maxIts < 100 * points.Length) {
				maxIts ++;
				Double2 p0 = pl.point;
				Double2 p1 = pl.next_element.point;
				Double2 p2 = pl.next_element.next_element.point;
				
				bool include = maxIts > 30 * points.Length;
				if (IsPositiveTriangle(p0, p1, p2, false)) {
					if (!PointsInsideTriangle(p0, p1, p2, include)) {
						// it was the triangle's ear :D
						indices.Add(pl.index);
						indices.Add(pl.next_element.index);
						indices.Add(pl.next_element.next_element.index);
						// remove it
						pl.next_element = pl.next_element.next_element;
					}		
				}
				// break if we're all alone in this world!
				if (pl.next_element.next_element == pl) {
					break;
				}
				
				pl = pl.next_element;
			}
			
			return indices.ToArray();
		}
	}

	
	/// <summary>
	/// Node of the circular list; index is the point's position in the caller's array and stays -1
	/// until set.
	/// </summary>
	class PointList {
		public Double2 point;
		public int index = -1;
		public PointList next_element;
		
		public PointList () {
		}
	}
}
