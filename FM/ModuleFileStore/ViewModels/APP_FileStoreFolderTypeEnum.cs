/*
 * Files starts at 1, so BuildingDocuments is 2 and the default value 0 names no member.
 */
namespace FM.ModuleFileStore.ViewModels
{
    public enum APP_FileStoreFolderTypeEnum
    {
        Files = 1,
        BuildingDocuments
    }
}
