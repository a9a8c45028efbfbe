// Stands in for Common.BimEngine.PickInfo, what a pick on the model hit: the element and the point, in render space.
using RalsaRo.Geometry3D;

namespace Common.BimEngine
{
	public class PickInfo
	{
		public int ElementID;
		public Float3 Position;
	}
}
