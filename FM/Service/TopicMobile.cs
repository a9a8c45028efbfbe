/*
 * Describes a topic by object type, ID, name, description and logo, plus rules for where it
 * applies and what it demands. Applicability is stated two ways: explicit lists for lots,
 * classifications, room types and buildings, and boolean flags that cover all of them. The class
 * holds no logic, so any check that a location fits a topic happens in the code that reads these
 * members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class TopicMobile {
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public int MasterId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Logo { get; set; }
        /// <summary>
        /// The list members have no initialiser and start null, so readers must allow for null as
        /// well as for an empty list.
        /// </summary>
        public List<int> RelatedLotMasterIds { get; set; }
        public List<string> ClassificationNames { get; set; }
        public List<int> ClassificationMasterIds { get; set; }
        public List<string> RoomTypes { get; set; }

        /// <summary>
        /// The RelateToAll and ValidForAll flags are independent of the matching lists. This class
        /// neither clears a list when its flag is true nor checks one against the other.
        /// </summary>
        public bool RelateToAllClassifications { get; set; }
        public bool RelateToAllRoomTypes { get; set; }
        public bool RelateToAllLots { get; set; }
        [DataMember(IsRequired = false)]
        public bool RelateToAllBuildings { get; set; }

        [DataMember(IsRequired = false)]
        public List<Int32> ValidForBuildingIds { get; set; }
        [DataMember(IsRequired = false)]
        public List<Int32> ValidForLotIds { get; set; }
        [DataMember(IsRequired = false)]
        public bool ValidForAllBuildings { get; set; }
        [DataMember(IsRequired = false)]
        public bool ValidForAllLots { get; set; }
        [DataMember(IsRequired = false)]
        public bool HasBuildingRelation { get; set; }
        [DataMember(IsRequired = false)]
        public bool HasRoomRelation { get; set; }
        [DataMember(IsRequired = false)]
        public bool HasAssetRelation { get; set; }
        [DataMember(IsRequired = false)]
        public bool HasLotRelation { get; set; }
        /// <summary>
        /// RoomRequired and PhotoRequired are plain flags, and enforcing them is left to the code
        /// that reads them.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool RoomRequired { get; set; }
        [DataMember(IsRequired = false)]
        public bool PhotoRequired { get; set; }
        [DataMember(IsRequired = false)]
        public int SortOrder { get; set; }

        
    }
}
