/*
 * A user with name, email, section ID and MasterID, plus an optional phone number that stays null
 * when absent. ResponseOrganisationStructure sends these as Users.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;


namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class SectionUser
    {
        public String Name { get; set; }
        public String Email { get; set; }
        public int SectionID { get; set; }
        public int MasterID { get; set; }
        [DataMember( IsRequired = false )]
        public String PhoneNumber { get; set; }
    }
}
