/*
 * Describes a single asset for display, tying its master ID to a room by ID and name and to its
 * helpdesk details.
 */
namespace FM.Service
{
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class AssetItem
    {
        #region Properties
        public int MasterID { get; set; }

        public int RoomMasterId { get; set; }

        public string Name { get; set; }

        public string Placement { get; set; }

        public string Detail { get; set; }

        public string Classification { get; set; }

        public string RoomName { get; set; }

        /// <summary>
        /// Null unless set; holds the object's helpdesk data, such as available topic IDs.
        /// </summary>
        public HelpdeskObjectInfo HelpdeskInfo { get; set; }

		#endregion
	}
}
