/*
 * Nested static classes hold one integer page-type constant, BuildingAssets = 0.
 */
namespace FMApp.Assets
{
    public static class AssetListPageViewModel
    {
        public static class AssetPageType
        {
            public const int BuildingAssets = 0;
        }
    }
}
