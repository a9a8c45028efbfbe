/*
 * Describes one asset row in a list, with a title plus placement, detail and classification text.
 */
namespace FM.Service
{
    using System.Runtime.Serialization;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class AssetListItem
    {
        #region Properties
        public int MasterID { get; set; }

        public string Title { get; set; }

        public string Placement { get; set; }

        public string Detail { get; set; }

        public string Classification { get; set; }

        /// <summary>
        /// Only Name carries the IsRequired = false flag in this type, so it may be missing from a
        /// payload.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Name { get; set; }
		#endregion
	}
}
