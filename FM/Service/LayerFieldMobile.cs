/*
 * Describes one configurable layer field sent to a mobile client: its identity, display texts,
 * unit, field type, whether a value is obligatory, its enumerated values, a sort key, an optional
 * default value and nested child fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class LayerFieldMobile
    {
        public int MasterID { get; set; }
        [DataMember( IsRequired = false )]
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public String Name { get; set; }
        public String MatchName { get; set; }
        public String Description { get; set; }
        public String UnitName { get; set; }
        public Boolean IsObligatory { get; set; }
        public LayerFieldTypeEnum LayerFieldType { get; set; }
        public List<LayerFieldValueMobile> LayerFieldValues { get; set; } // Enumerated values for layer field. Values will be used for checkboxes, dropdown and radiobuttons
        [DataMember( IsRequired = false )]
        public int SortOrder { get; set; }
        [DataMember(IsRequired = false)]
        public String DefaultValue { get; set; }
        /// <summary>
        /// Nests further LayerFieldMobile instances, so fields can form a tree; it has no
        /// initializer and stays null when not sent, so check it before iterating.
        /// </summary>
        [DataMember( IsRequired = false )]
        public List<LayerFieldMobile> Children { get; set; }
    }
}
