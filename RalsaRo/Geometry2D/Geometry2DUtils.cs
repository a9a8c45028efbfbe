/*
 * Builds outlines from 2D geometry: a gift-wrapping convex hull over a point list, an outline that
 * starts from that hull and, where a hull edge is not an input segment, tries to follow the
 * segments between the two hull vertices instead, and a joiner that chains segments into polylines
 * or closed loops. GetConvexHull and GetOutline share the private hull walk, both starting it at
 * the vertex with the smallest Y. GetOutline and LinesToPolygons read their input as consecutive
 * pairs, so elements 2k and 2k+1 form segment k.
 */
using System;
using System.Collections.Generic;

namespace RalsaRo.Geometry2D
{
	public class Geometry2DUtils
	{
		#region Computation of stuff
		/// <summary>
		/// Starts from the first vertex with the smallest Y. The list must hold at least one
		/// vertex, since the private overload reads vertices[minidx]. tau is the distance below
		/// which two points count as the same.
		/// </summary>
		public static List<Double2> GetConvexHull(List<Double2> vertices, double tau = 1E-05)
		{
			int lowestIndex = 0;
			for (int i = 1; i < vertices.Count; i++)
			{
				if (vertices[i].Y < vertices[lowestIndex].Y)
				{
					lowestIndex = i;
				}
			}
			return Geometry2DUtils.GetConvexHull(vertices, lowestIndex, tau);
		}
		/// <summary>
		/// Jarvis march: it starts heading along +X and at each step takes the candidate whose
		/// direction has the largest cosine with the current heading, that is, the smallest turn,
		/// so the walk keeps every point on one side. Ties keep the earliest candidate in the list.
		/// The loop is capped at vertices.Count points, so a walk that never closes still ends.
		/// </summary>
		private static List<Double2> GetConvexHull(List<Double2> vertices, int minidx, double tau = 1E-05)
		{
			Double2 current = vertices[minidx];
			Double2 direction = new Double2(1.0, 0.0);
			List<Double2> hull = new List<Double2>();
			while (hull.Count < vertices.Count)
			{
				hull.Add(current);
				Double2 next = default(Double2);
				double bestCos = double.MinValue;
				foreach (Double2 candidate in vertices)
				{
					Double2 v = candidate - current;
					double distance = v.Length();
					// Skips the current point and any point within tau of it, which would give a
					// zero or near-zero direction.
					if (distance >= tau)
					{
						double cos = v.Dot(direction) / distance;
						if (cos > bestCos)
						{
							bestCos = cos;
							next = candidate;
						}
					}
				}
				// Stops when nothing lies farther than tau, or when the best next point is the
				// start, which closes the hull.
				if (bestCos == double.MinValue || next.Dist(hull[0]) < tau)
				{
					break;
				}
				// Once the hull has two points, it stops if heading back to the start turns no
				// more than the best candidate, with tau of slack.
				if (hull.Count > 1 && Double2.Normalize(hull[0] - current).Dot(direction) >= bestCos - tau)
				{
					break;
				}
				direction = Double2.Normalize(next - current);
				current = next;
			}
			return hull;
		}
		/// <summary>
		/// Returns the hull vertices in walk order. For a hull vertex whose next hull edge is not
		/// an input segment, it substitutes the hit points found by tracing along the segments. A
		/// hull of fewer than three points is returned as it is.
		/// </summary>
		public static List<Double2> GetOutline(List<Double2> vertices)
		{
			if (vertices.Count == 0)
			{
				return new List<Double2>();
			}
			AABS bounds = new AABS();
			int lowestIndex = 0;
			for (int i = 1; i < vertices.Count; i++)
			{
				bounds.Update(vertices[i]);
				if (vertices[i].Y < vertices[lowestIndex].Y)
				{
					lowestIndex = i;
				}
			}
			// reach is 0.5% of the larger bounding-box side and serves as snap radius and segment
			// extension; tolerance is 5% of reach. Example: a 200 by 50 box gives reach 1.0 and
			// tolerance 0.05.
			double reach = Math.Max(bounds.Max.X - bounds.Min.X, bounds.Max.Y - bounds.Min.Y) * 0.005;
			double tolerance = reach * 0.05;
			List<Double2> hull = Geometry2DUtils.GetConvexHull(vertices, lowestIndex, 1E-05);
			if (hull.Count < 3)
			{
				return hull;
			}
			List<Double2> outline = new List<Double2>();
			for (int j = 0; j < hull.Count; j++)
			{
				Double2 edgeEnd = hull[j];
				// edgeStart is the previous hull vertex, wrapping to the last one when j is 0.
				Double2 edgeStart = hull[(j - 1 + hull.Count) % hull.Count];
				bool edgeIsInputLine = false;
				// Looks for an input segment joining hull[j] to hull[j+1] in either direction,
				// using exact equality; a match means the boundary already follows the input
				// there.
				for (int k = 0; k < vertices.Count; k += 2)
				{
					if ((!(vertices[k] == edgeEnd) || !(vertices[k + 1] == hull[(j + 1) % hull.Count])) && (!(vertices[k + 1] == edgeEnd) || !(vertices[k] == hull[(j + 1) % hull.Count])))
					{
						continue;
					}
					edgeIsInputLine = true;
					break;
				}
				if (edgeIsInputLine)
				{
					outline.Add(edgeEnd);
				}
				else
				{
					// Walks from segment to segment. Each pass moves from edgeStart toward edgeEnd
					// extended by reach, finds the best hit on some segment, then continues along
					// that segment toward its chosen endpoint. The walk is capped at
					// vertices.Count points.
					List<Double2> detour = new List<Double2>();
					bool detourValid = false;
					while (detour.Count < vertices.Count)
					{
						Double2 nextEnd = new Double2(0.0, 0.0);
						Double2 nextStart = nextEnd;
						Double2 segStart = edgeStart;
						Double2 segEnd = edgeEnd;
						Double2 dir = edgeEnd - edgeStart;
						Double2 extension = Double2.Normalize(dir) * reach;
						segEnd += extension;
						// segMin and segMax bound the extended current segment, for a cheap
						// rejection before intersecting.
						Double2 segMin = segStart;
						Double2 segMax = segStart;
						if (segEnd.X < segStart.X)
						{
							segMin.X = segEnd.X;
						}
						else
						{
							segMax.X = segEnd.X;
						}
						if (segEnd.Y < segStart.Y)
						{
							segMin.Y = segEnd.Y;
						}
						else
						{
							segMax.Y = segEnd.Y;
						}
						double bestDistance = double.MaxValue;
						double bestAngle = double.MaxValue;
						for (int k = 0; k < vertices.Count; k += 2)
						{
							Double2 lineA = vertices[k];
							Double2 lineB = vertices[k + 1];
							Double2 hit;
							// An endpoint within reach of edgeEnd is taken directly as the hit,
							// the nearer one when both qualify; otherwise the segment is extended
							// by reach at both ends and intersected.
							if (lineA.Dist(edgeEnd) < lineB.Dist(edgeEnd) && lineA.Dist(edgeEnd) < reach)
							{
								hit = lineA;
							}
							else if (lineB.Dist(edgeEnd) < reach)
							{
								hit = lineB;
							}
							else
							{
								Double2 lineExtension = Double2.Normalize(lineB - lineA) * reach;
								lineA -= lineExtension;
								lineB += lineExtension;
								Double2 lineMin = lineA;
								Double2 lineMax = lineA;
								if (lineB.X < lineA.X)
								{
									lineMin.X = lineB.X;
								}
								else
								{
									lineMax.X = lineB.X;
								}
								if (lineB.Y < lineA.Y)
								{
									lineMin.Y = lineB.Y;
								}
								else
								{
									lineMax.Y = lineB.Y;
								}
								if (lineMax.X < segMin.X || lineMax.Y < segMin.Y || lineMin.Y > segMax.Y || lineMin.X > segMax.X)
								{
									continue;
								}
								hit = Tools2D.LineLineIntersect(edgeStart, edgeEnd, vertices[k], vertices[k + 1]);
								// Rejects hits that lie before segStart or past segEnd along dir,
								// or outside the extended segment.
								if (Double2.Dot(dir, hit - segStart) < 0.0 || Double2.Dot(dir, hit - segEnd) > 0.0 || Double2.Dot(lineB - lineA, hit - lineA) < 0.0 || Double2.Dot(lineB - lineA, hit - lineB) > 0.0)
								{
									continue;
								}
							}
							double hitDistance = (hit - edgeStart).Length();
							// Ignores hits within tolerance of the point the walk is leaving,
							// unless the hit is exactly edgeEnd.
							if (hitDistance <= tolerance && !(hit == edgeEnd))
							{
								continue;
							}
							// A hit more than reach beyond the best distance so far cannot win.
							if (hitDistance >= bestDistance + reach)
							{
								continue;
							}
							// 2π marks an endpoint that is not a candidate: one within tolerance
							// of the hit that is also the nearer of the two.
							double angleA = (float)(2 * Math.PI);
							double angleB = angleA;
							double distA = (vertices[k] - hit).Length();
							double distB = (vertices[k + 1] - hit).Length();
							double heading = (float)Math.Atan2(dir.Y, dir.X);
							if (distA > tolerance || distA > distB)
							{
								// Angle from the heading to this endpoint, wrapped into (-π, π]
								// and lowered by 0.01. Straight ahead gives -0.01, a left quarter
								// turn π/2-0.01, a right quarter turn -π/2-0.01, so smaller means
								// more clockwise.
								angleA = (Math.Atan2(vertices[k].Y - hit.Y, vertices[k].X - hit.X) - heading + 3 * Math.PI - 0.01) % (2 * Math.PI) - Math.PI;
							}
							if (distB > tolerance || distB > distA)
							{
								angleB = (Math.Atan2(vertices[k + 1].Y - hit.Y, vertices[k + 1].X - hit.X) - heading + 3 * Math.PI - 0.01) % (2 * Math.PI) - Math.PI;
							}
							// Skips hits where both endpoints turn left, when a straight or right
							// turn is already held or the hit is still short of the current edge's
							// end.
							if (angleA > tolerance && angleB > tolerance && (bestAngle < tolerance || hitDistance < dir.Length()))
							{
								continue;
							}
							// With a straight or right turn already held, a hit farther by more
							// than tolerance is dropped.
							if (bestAngle < tolerance && bestDistance + tolerance < hitDistance)
							{
								continue;
							}
							// Otherwise the hit is kept only if it turns more clockwise or is
							// nearer by more than tolerance.
							if (angleA >= bestAngle && angleB >= bestAngle && hitDistance > bestDistance - tolerance)
							{
								continue;
							}
							// The best hit is where the walk continues; nextEnd is the endpoint
							// with the smaller angle.
							bestDistance = Math.Min(hitDistance, bestDistance);
							bestAngle = ((angleA < angleB) ? angleA : angleB);
							nextStart = hit;
							nextEnd = ((angleA < angleB) ? vertices[k] : vertices[k + 1]);
						}
						// With no hit this pass the walk ends. detourValid still holds its value
						// from the previous pass, so points already found are kept, while a miss
						// on the first pass falls back to hull[j].
						if (!(bestDistance < float.MaxValue))
						{
							break;
						}
						detourValid = true;
						// Reaching hull[j+1] ends the detour; that vertex itself is handled in the
						// next j.
						if (detour.Count > 0 && nextStart.Dist(hull[(j + 1) % hull.Count]) < tolerance)
						{
							break;
						}
						// Revisiting a detour point, or coming near any hull vertex other than
						// hull[j] and hull[j+1], abandons the detour and falls back to hull[j].
						for (int k = 0; k < detour.Count; k++)
						{
							if (nextStart == detour[k])
							{
								detourValid = false;
								break;
							}
						}
						for (int l = 0; l < hull.Count; l++)
						{
							if (l != j && l != (j + 1) % hull.Count && nextStart.Dist(hull[l]) < tolerance)
							{
								detourValid = false;
								break;
							}
						}
						if (!detourValid)
						{
							break;
						}
						detour.Add(nextStart);
						edgeStart = nextStart;
						edgeEnd = nextEnd;
					}
					if (detourValid)
					{
						outline.AddRange(detour);
					}
					else
					{
						outline.Add(hull[j]);
					}
				}
			}
			return outline;
		}
		#endregion

		#region Conversion

		/// <summary>
		/// Joins segments whose endpoints lie within epsilon into polylines; a trailing unpaired
		/// point is ignored. The queue works as a stack. Example: with segments (0,0)-(1,0) and
		/// (1,0)-(1,1), the second is popped first and goes to polys; the first then ends where it
		/// starts, so it loses its last point and is put in front, giving (0,0),(1,0),(1,1).
		/// </summary>
		public static List<List<Double2>> LinesToPolygons(List<Double2> lines, double epsilon = 1e-07)
		{
			// not a line
			if (lines.Count < 2)
			{
				return new List<List<Double2>>();
			}
			List<List<Double2>> polys = new List<List<Double2>>();
			List<List<Double2>> queue = new List<List<Double2>>();
			for (int i = 0; i < lines.Count / 2; i++)
			{
				List<Double2> tmp = new List<Double2>();
				tmp.Add(lines[i * 2]);
				tmp.Add(lines[i * 2 + 1]);
				queue.Add(tmp);
			}
			while (queue.Count > 0)
			{
				List<Double2> item = queue[queue.Count - 1];
				queue.RemoveAt(queue.Count - 1);
				bool merged = true;
				// check if there is another polygon that fits
				for (int i = polys.Count - 1; i >= 0; i--)
				{
					List<Double2> poly = polys[i];
					bool merge_ab = poly[0].Dist(item[0]) < epsilon;
					bool merge_a_ = poly[0].Dist(item[item.Count - 1]) < epsilon;
					bool merge_ba = poly[poly.Count - 1].Dist(item[0]) < epsilon;
					bool merge__a = poly[poly.Count - 1].Dist(item[item.Count - 1]) < epsilon;

					// Joining at the polyline's end drops the polyline's copy of the shared point;
					// item is reversed first if it meets with its own end.
					if (merge_ba || merge__a)
					{
						if (merge__a)
						{
							item.Reverse();
						}
						poly.RemoveAt(poly.Count - 1);
						poly.AddRange(item);
					}
					else if (merge_a_ || merge_ab)
					{
						// Joining at the polyline's start turns item so that its end meets, drops
						// item's copy of the shared point and inserts the rest in front.
						if (merge_ab)
						{
							item.Reverse();
						}
						item.RemoveAt(item.Count - 1);
						poly.InsertRange(0, item);
					}
					// merged is cleared when the item joined a polyline, so the item is not also
					// stored as a separate polyline.
					if (merge_ab || merge__a || merge_a_ || merge_ba)
					{
						// put the joined polygon back in the queue
						merged = false;
						polys.RemoveAt(i);
						queue.Add(poly);
						break;
					}
				}
				if (merged)
				{
					polys.Add(item);
				}
			}
			foreach (List<Double2> poly in polys)
			{
				// A polyline whose ends meet is closed, and its duplicate last point is removed.
				if (poly[0].Dist(poly[poly.Count - 1]) < epsilon)
				{
					poly.RemoveAt(poly.Count - 1);
				}
			}
			return polys;
		}
		#endregion
	}
}
