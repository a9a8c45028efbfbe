// Stands in for LibTessDotNet's ElementType (LibTessDotNet is not served by any registry here).
namespace LibTessDotNet
{
    public enum ElementType
    {
        Polygons
    }
}
