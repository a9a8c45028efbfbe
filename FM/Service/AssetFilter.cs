/*
 * Carries the criteria for selecting assets: building, floor and room IDs, a classification code,
 * and optional parent, classification and discipline IDs.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class AssetFilter
    {
        #region Properties
        public int BuildingMasterId { get; set; }

        public int FloorMasterId { get; set; }
        
        public int RoomMasterId { get; set; }

        public string ClassificationCode { get; set; }

        /// <summary>
        /// Unset integer IDs stay at zero, so zero is what a reader sees when no parent was given.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int ParentMasterId { get; set; }

        [DataMember(IsRequired = false)]
        public int ClassificationMasterID { get; set; }

        /// <summary>
        /// Stays null unless assigned, so readers must handle null as well as an empty list.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<int> DisciplineMasterIDs { get; set; }

		#endregion
	}
}
