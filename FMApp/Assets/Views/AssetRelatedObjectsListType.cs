/*
 * Kinds of asset-related lists, numbered 0 to 3.
 */
namespace FMApp.Assets.Views
{
    public enum AssetRelatedObjectsListType
    {
        History = 0,
        Upcoming = 1,
        Recurring = 2,
        ServiceAgreements = 3,
    }
}
