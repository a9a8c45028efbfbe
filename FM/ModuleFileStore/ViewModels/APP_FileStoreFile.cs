/*
 * Data record for a file in the file store, with one derived Detail text.
 */
using System;

namespace FM.ModuleFileStore.ViewModels
{
    public class APP_FileStoreFile
    {
        public int FolderID { get; set; }
        public APP_FileStoreFolderTypeEnum FolderType { get; set; }
        public int AssetMasterID { get; set; }
        public int UploadID { get; set; }
        public int? DrawingID { get; set; }
        public string Filename { get; set; }
        public string Description { get; set; }
        public string Caption { get; set; }
        public string SizeString { get; set; }
        public int Version { get; set; }
        public DateTime Uploaded { get; set; }
        public string DownloadURL { get; set; }
        public string Detail { get; private set; }

        /// <summary>
        /// Detail is not recomputed on its own; call this after setting SizeString or Uploaded.
        /// With no upload date the result is the size alone; otherwise it is, for example, "2 MB, "
        /// followed by the short date.
        /// </summary>
        public void UpdateDetail()
        {
            Detail = Uploaded == default(DateTime) ? SizeString : SizeString + ", " + Uploaded.ToString("d");
        }
    }
}
