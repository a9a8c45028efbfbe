/*
 * Holds an integer ID with a 3D position and surface normal.
 */
using RalsaRo.Geometry3D;

namespace Common.Droid.GLRenderer
{
    public class PickInfo
    {
        public int ID;
        public Float3 Position;
        public Float3 Normal;
    }
}
