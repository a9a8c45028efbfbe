/*
 * Defines a contact person record and a container that splits such records into supplier contacts
 * and other contacts. Every member of MobileContactPerson is marked not required, so any of them
 * may be missing from a message and then keeps its default: 0 for the IDs and ContactType, null
 * for the texts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;


namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class MobileContactPerson
    {
        [DataMember(IsRequired = false)]
        public int MasterID { get; set; }
        [DataMember(IsRequired = false)]
        public String Company { get; set; }
        [DataMember(IsRequired = false)]
        public string Description { get; set; }
        [DataMember(IsRequired = false)]
        public String Title { get; set; }
        [DataMember(IsRequired = false)]
        public int CompanyMasterID { get; set; }
        [DataMember(IsRequired = false)]
        public int SectionMasterID { get; set; }
        [DataMember(IsRequired = false)]
        public ContactTypeEnum ContactType { get; set; }
        [DataMember(IsRequired = false)]
        public string Name { get; set; }
        [DataMember(IsRequired = false)]
        public string Email { get; set; }
        [DataMember(IsRequired = false)]
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// Holds two independent lists of MobileContactPerson; neither is initialized, so either can be
    /// null.
    /// </summary>
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class MobileContactPersons
    {
        public List<MobileContactPerson> SupplierContactPersons { get; set; }
        public List<MobileContactPerson> ContactPersons { get; set; }
    }
}
