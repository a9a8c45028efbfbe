// Stands in for LibTessDotNet's ContourVertex (LibTessDotNet is not served by any registry here).
namespace LibTessDotNet
{
    public struct ContourVertex
    {
        public Vec3 Position;
        public object Data;
    }
}
