/*
 * Carries a lot to the mobile client: its name, estate and location texts, a single
 * latitude/longitude point, a Coordinate list, and the IDs of the topics, projects and accounts
 * available for it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class LotMobile
    {
        public int MasterID { get; set; }
        public String Name { get; set; }
        public String EstateName { get; set; }
        public String LocationName { get; set; }
        public Double Latitude { get; set; }
        public Double Longitude { get; set; }
        public List<Coordinate> Coordinates { get; set; }
        public List<int> AvailableTopicMasterIds { get; set; }
        /// <summary>
        /// This list, AvailableAccountMasterIds and ShowInHelpDesk are optional; when absent from a
        /// message they keep their defaults, null and false.
        /// </summary>
        [DataMember( IsRequired = false )]
        public List<int> AvailableProjectMasterIds { get; set; }
        [DataMember( IsRequired = false )]
        public List<int> AvailableAccountMasterIds { get; set; }
        [DataMember( IsRequired = false )]
        public bool ShowInHelpDesk { get; set; }
    }
}
