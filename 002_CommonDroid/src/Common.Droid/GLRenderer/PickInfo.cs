using RalsaRo.Geometry3D;

namespace Common.Droid.GLRenderer
{
    /// <summary>What a pick ray hit: the mesh ID, and the point and surface normal in world space.</summary>
    public class PickInfo
    {
        public int ID;
        public Float3 Position;
        public Float3 Normal;
    }
}
