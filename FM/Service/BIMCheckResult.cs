/*
 * Holds the result for one BIM element: its unique and BIM IDs, an asset report, and an optional
 * element record.
 */
namespace FM.Service
{
    using System.Runtime.Serialization;
    using System.Reflection;
    
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class BIMCheckResult
    {
        #region Properties

        public string UniqueID { get; set; }
        public string BimID { get; set; }

        public AssetReport AssetReport { get; set; }

        /// <summary>
        /// Only BIMElement is flagged not required here, so readers should expect it to be null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public BIMElement BIMElement { get; set; }

		#endregion
	}
}
