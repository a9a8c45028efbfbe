namespace FMApp.Assets
{
    public static class AssetListPageViewModel
    {
        /// <summary>The classification an <see cref="Views.AssetListPage"/> lists; a building's assets are those of every classification.</summary>
        public static class AssetPageType
        {
            public const int BuildingAssets = 0;
        }
    }
}
