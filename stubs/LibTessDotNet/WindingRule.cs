// Stands in for LibTessDotNet's WindingRule (LibTessDotNet is not served by any registry here).
namespace LibTessDotNet
{
    public enum WindingRule
    {
        EvenOdd
    }
}
