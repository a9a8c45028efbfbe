/*
 * Half-edge node: a fixed index and origin point, with previous, next and twin links, plus a
 * vertex type and helper reference that start as REGULAR_VERTEX and null.
 */
using System;

namespace RalsaRo.Geometry2D {
	class HalfEdge2D {
		private int _index;
		public Double2 Origin;
		public HalfEdge2D Prev;
		public HalfEdge2D Next;
		public HalfEdge2D Twin;
		public VertexType Touched;
		public HalfEdge2D Helper;
		
		public int Index {
			get {
				return _index;
			}
		}
		public double X {
			get {
				return Origin.X;
			}
		}
		public double Y {
			get {
				return Origin.Y;
			}
		}
		
		public HalfEdge2D (Double2 origin, int index) {
			_index = index;
			
			Origin = origin;
			Prev = null;
			Next = null;
			Twin = null;
			Touched = VertexType.REGULAR_VERTEX;
			Helper = null;
		}
	}
}
