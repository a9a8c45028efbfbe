/*
 * An account with MasterID, name, account number, description and a list of related region IDs;
 * ResponseOrganisationStructure sends a list of these.
 */
using System;
using System.Collections.Generic;

using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class RPC_Account
    {
        public int MasterID { get; set; }
        public String Name { get; set; }
        public String AccountNumber { get; set; }
        public String Description { get; set; }
        public List<int> RelatedRegionIDs { get; set; }
    }
}
