/*
 * Drawing selection modes; None is last (3), so the default is FM.
 */
namespace FM.Common.Views
{
    public enum DrawingSelectionMode
    {
        FM,
        Field,
        AllFloors,
        None
    }
}
