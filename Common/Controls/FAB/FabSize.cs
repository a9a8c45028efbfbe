/*
 * Two floating action button sizes; Normal is the default.
 */
namespace Common.Controls.FAB
{
    public enum FabSize
    {
        Normal,
        Mini
    }
}
