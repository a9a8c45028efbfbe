// Stands in for LibTessDotNet's Vec3 (LibTessDotNet is not served by any registry here).
namespace LibTessDotNet
{
    public struct Vec3
    {
        public float X, Y, Z;
    }
}
