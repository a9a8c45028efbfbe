using System;
using System.Collections.Generic;

namespace RalsaRo.Geometry2D
{
	public class Geometry2DUtils
	{
		#region Computation of stuff
		public static List<Double2> GetConvexHull(List<Double2> vertices, double tau = 1E-05)
		{
			int num = 0;
			for (int i = 1; i < vertices.Count; i++)
			{
				if (vertices[i].Y < vertices[num].Y)
				{
					num = i;
				}
			}
			return Geometry2DUtils.GetConvexHull(vertices, num, tau);
		}
		private static List<Double2> GetConvexHull(List<Double2> vertices, int minidx, double tau = 1E-05)
		{
			Double2 a = vertices[minidx];
			Double2 right = new Double2(1.0, 0.0);
			List<Double2> list = new List<Double2>();
			while (list.Count < vertices.Count)
			{
				list.Add(a);
				Double2 a2 = default(Double2);
				double num = double.MinValue;
				foreach (Double2 current in vertices)
				{
					Double2 v = current - a;
					double num2 = v.Length();
					if (num2 >= tau)
					{
						double num3 = v.Dot(right) / num2;
						if (num3 > num)
						{
							num = num3;
							a2 = current;
						}
					}
				}
				if (num == double.MinValue || a2.Dist(list[0]) < tau)
				{
					break;
				}
				if (list.Count > 1 && Double2.Normalize(list[0] - a).Dot(right) >= num - tau)
				{
					break;
				}
				right = Double2.Normalize(a2 - a);
				a = a2;
			}
			return list;
		}
		public static List<Double2> GetOutline(List<Double2> vertices)
		{
			if (vertices.Count == 0)
			{
				return new List<Double2>();
			}
			AABS aABS = new AABS();
			int num = 0;
			for (int i = 1; i < vertices.Count; i++)
			{
				aABS.Update(vertices[i]);
				if (vertices[i].Y < vertices[num].Y)
				{
					num = i;
				}
			}
			double num2 = Math.Max(aABS.Max.X - aABS.Min.X, aABS.Max.Y - aABS.Min.Y) * 0.005;
			double num3 = num2 * 0.05;
			List<Double2> list = Geometry2DUtils.GetConvexHull(vertices, num, 1E-05);
			if (list.Count < 3)
			{
				return list;
			}
			List<Double2> list2 = new List<Double2>();
			for (int j = 0; j < list.Count; j++)
			{
				Double2 double2 = list[j];
				Double2 double3 = list[(j - 1 + list.Count) % list.Count];
				bool flag = false;
				for (int k = 0; k < vertices.Count; k += 2)
				{
					if ((!(vertices[k] == double2) || !(vertices[k + 1] == list[(j + 1) % list.Count])) && (!(vertices[k + 1] == double2) || !(vertices[k] == list[(j + 1) % list.Count])))
					{
						continue;
					}
					flag = true;
					break;
				}
				if (flag)
				{
					list2.Add(double2);
				}
				else
				{
					List<Double2> list3 = new List<Double2>();
					bool flag2 = false;
					while (list3.Count < vertices.Count)
					{
						Double2 double4 = new Double2(0.0, 0.0);
						Double2 double5 = double4;
						Double2 double6 = double3;
						Double2 double7 = double2;
						Double2 v = double2 - double3;
						Double2 v2 = Double2.Normalize(v) * num2;
						double7 += v2;
						Double2 double8 = double6;
						Double2 double9 = double6;
						if (double7.X < double6.X)
						{
							double8.X = double7.X;
						}
						else
						{
							double9.X = double7.X;
						}
						if (double7.Y < double6.Y)
						{
							double8.Y = double7.Y;
						}
						else
						{
							double9.Y = double7.Y;
						}
						double num4 = double.MaxValue;
						double value = double.MaxValue;
						for (int k = 0; k < vertices.Count; k += 2)
						{
							Double2 double10 = vertices[k];
							Double2 double11 = vertices[k + 1];
							Double2 double13;
							if (double10.Dist(double2) < double11.Dist(double2) && double10.Dist(double2) < num2)
							{
								Double2 double12 = double10;
								double13 = double12;
							}
							else if (double11.Dist(double2) < num2)
							{
								Double2 double12 = double11;
								double13 = double12;
							}
							else
							{
								Double2 v3 = Double2.Normalize(double11 - double10) * num2;
								double10 -= v3;
								double11 += v3;
								Double2 double14 = double10;
								Double2 double15 = double10;
								if (double11.X < double10.X)
								{
									double14.X = double11.X;
								}
								else
								{
									double15.X = double11.X;
								}
								if (double11.Y < double10.Y)
								{
									double14.Y = double11.Y;
								}
								else
								{
									double15.Y = double11.Y;
								}
								if (double15.X < double8.X || double15.Y < double8.Y || double14.Y > double9.Y || double14.X > double9.X)
								{
									continue;
								}
								double13 = Tools2D.LineLineIntersect(double3, double2, vertices[k], vertices[k + 1]);
								if (Double2.Dot(v, double13 - double6) < 0.0 || Double2.Dot(v, double13 - double7) > 0.0 || Double2.Dot(double11 - double10, double13 - double10) < 0.0 || Double2.Dot(double11 - double10, double13 - double11) > 0.0)
								{
									continue;
								}
							}
							double num5 = (double13 - double3).Length();
							if (num5 <= num3 && !(double13 == double2))
							{
								continue;
							}
							if (num5 >= num4 + num2)
							{
								continue;
							}
							double num6 = 6.2831854820251465;
							double num7 = num6;
							double num8 = (vertices[k] - double13).Length();
							double num9 = (vertices[k + 1] - double13).Length();
							double num10 = (float)Math.Atan2(v.Y, v.X);
							if (num8 > num3 || num8 > num9)
							{
								num6 = (Math.Atan2(vertices[k].Y - double13.Y, vertices[k].X - double13.X) - num10 + 9.4247779607693793 - 0.01) % 6.2831853071795862 - 3.1415926535897931;
							}
							if (num9 > num3 || num9 > num8)
							{
								num7 = (Math.Atan2(vertices[k + 1].Y - double13.Y, vertices[k + 1].X - double13.X) - num10 + 9.4247779607693793 - 0.01) % 6.2831853071795862 - 3.1415926535897931;
							}
							if (num6 > num3 && num7 > num3 && (value < num3 || num5 < v.Length()))
							{
								continue;
							}
							if (value < num3 && num4 + num3 < num5)
							{
								continue;
							}
							if (num6 >= value && num7 >= value && num5 > num4 - num3)
							{
								continue;
							}
							num4 = Math.Min(num5, num4);
							value = ((num6 < num7) ? num6 : num7);
							double5 = double13;
							double4 = ((num6 < num7) ? vertices[k] : vertices[k + 1]);
						}
						if (!(num4 < 3.4028234663852886E+38))
						{
							break;
						}
						flag2 = true;
						if (list3.Count > 0 && double5.Dist(list[(j + 1) % list.Count]) < num3)
						{
							break;
						}
						for (int k = 0; k < list3.Count; k++)
						{
							if (double5 == list3[k])
							{
								flag2 = false;
								break;
							}
						}
						for (int l = 0; l < list.Count; l++)
						{
							if (l != j && l != (j + 1) % list.Count && double5.Dist(list[l]) < num3)
							{
								flag2 = false;
								break;
							}
						}
						if (!flag2)
						{
							break;
						}
						list3.Add(double5);
						double3 = double5;
						double2 = double4;
					}
					if (flag2)
					{
						list2.AddRange(list3);
					}
					else
					{
						list2.Add(list[j]);
					}
				}
			}
			return list2;
		}
		#endregion

		#region Conversion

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
						if (merge_ab)
						{
							item.Reverse();
						}
						item.RemoveAt(item.Count - 1);
						poly.InsertRange(0, item);
					}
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
