/*
 * Plain record of a file-store folder's ID, type and name.
 */
namespace FM.ModuleFileStore.ViewModels
{
    public class APP_FileStoreFolder
    {
        public int ID { get; set; }
        public APP_FileStoreFolderTypeEnum FolderType { get; set; }
        public string Name { get; set; }
    }
}
