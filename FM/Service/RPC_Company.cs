/*
 * A company with MasterID, name, description and an access flag, plus optional Disclipine text,
 * CVR text and related region IDs; ResponseOrganisationStructure sends lists of these.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using System.Runtime.Serialization;
namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class RPC_Company
    {
        public int MasterID { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public bool HasAnyAccess { get; set; }
        /// <summary>
        /// This member, CVR and RelatedRegionIDs stay null when absent from a message.
        /// </summary>
        [DataMember(IsRequired = false)]
        public String Disclipine { get; set; }
        [DataMember(IsRequired = false)]
        public String CVR { get; set; }
        [DataMember(IsRequired = false)]
        public List<int> RelatedRegionIDs { get; set; }
    }
}
