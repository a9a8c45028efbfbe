/*
 * Describes one floor: ID, name, building ID, floor number, drawing IDs, an optional BIM level
 * height, drawing format and default drawing ID.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class FloorInfo
    {
        #region Properties
        public int MasterID { get; set; }

        public string Name { get; set; }

        public int BuildingMasterId { get; set; }

        public int FloorNumber { get; set; }

        public List<int> DrawingMasterIds { get; set; }

        /// <summary>
        /// Nullable, so null marks no BIM height, which stays distinct from 0.0.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double? BIMLevelHeight { get; set; }

        /// <summary>
        /// When unset this holds the enum's zero value.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DrawingFormatTypeEnum DrawingType { get; set; }

        /// <summary>
        /// Unlike DrawingHierarchyItem's nullable DefaultDrawingID, this is a plain int that
        /// defaults to zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int DefaultDrawingMasterID { get; set; }
		#endregion
	}
}
