/*
 * Holds one enumerated value of a layer field, with match name, description and a sort key; values
 * can nest through Children and also record their parent in ParentMasterID.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class LayerFieldValueMobile
    {
        public int MasterID { get; set; }
        public int LayerFieldMasterID { get; set; }
        public int? ParentMasterID { get; set; } // If this is null, it is root
        public String Value { get; set; }
        public String MatchName { get; set; }
        public String Description { get; set; }
        [DataMember( IsRequired = false )]
        public List<LayerFieldValueMobile> Children { get; set; }
        [DataMember( IsRequired = false )]
        public int SortOrder { get; set; }
    }
}
