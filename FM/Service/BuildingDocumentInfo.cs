/*
 * Describes a building document or group of documents: master ID, count, matched attribute, names,
 * download link, file size, uploader, upload date and version.
 */
namespace FM.Service
{
    using System;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class BuildingDocumentInfo
    {
        #region Properties
        /// <summary>
        /// MasterID and UploadedDate are nullable, so a missing value stays distinct from zero or a
        /// default date.
        /// </summary>
        public int? MasterID { get; set; }
        public int Count { get; set; }
        public AttributeNameEnum MatchName { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string DownloadURL { get; set; }
        /// <summary>
        /// File size is split into unit and value text, so comparing sizes needs both parsed.
        /// </summary>
        public string FileSizeUnit { get; set; }
        public string FileSizeValue { get; set; }
        public string UploadedBy { get; set; }
        public DateTime? UploadedDate { get; set; }
        public string Version { get; set; }
		#endregion
	}
}
