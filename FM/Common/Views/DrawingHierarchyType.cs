/*
 * Drawing hierarchy node kinds with explicit values 0 to 5, so reordering the lines keeps each
 * value.
 */
namespace FM.Common.Views
{
    public enum DrawingHierarchyType
    {
        Building = 0,
        Level = 1,
        Drawing = 2,

        Grouping = 3,

        LevelCut = 4,
        Infrastructure = 5,
    }
}
