/*
 * A service agreement with its own MasterID and name, the company's name and MasterID, and an
 * optional ViewReport that stays null when absent.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class RPC_ServiceAgreement
    {
        public int MasterID { get; set; }
        public String Name { get; set; }
        public String CompanyName { get; set; }
        public int CompanyMasterID { get; set; }
        [DataMember(IsRequired = false)]
        public ViewReport Report { get; set; }
    }
}
