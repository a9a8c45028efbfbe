/*
 * Describes one attachment by ID, with an inline data URL, a remote file URL and name, a thumbnail
 * URL, a caption and a file extension. Any of the strings may be null.
 */
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewCommentAttachmentBase {
        public int ID { get; set; }
        public string DataUrl { get; set; }
        public string RemoteFileUrl { get; set; }
        public string RemoteFileName { get; set; }
        public string ThumbnailUrl { get; set; }
        public string Caption { get; set; }
        public string FileExtension { get; set; }
    }
}
