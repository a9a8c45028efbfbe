/*
 * A project with MasterID, name, code, description and related region IDs, shaped like RPC_Account
 * with Code in place of the account number.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class RPC_Project
    {
        public int MasterID { get; set; }
        public String Name { get; set; }
        public String Code { get; set; }
        public String Description { get; set; }
        public List<int> RelatedRegionIDs { get; set; }
    }
}
