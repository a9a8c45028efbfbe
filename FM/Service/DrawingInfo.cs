/*
 * Describes a drawing's master ID, status and URL, with an optional UV transformation view.
 */
namespace FM.Service
{
    using System.Runtime.Serialization;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DrawingInfo
    {
        #region Properties
        [DataMember(IsRequired = false)]
        public int DrawingMasterID { get; set; }
        public DrawingStatusEnum Status { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Mapping is flagged not required, so readers must allow for null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public ViewUVTransformation Mapping { get; set; }
        #endregion
    }
}
