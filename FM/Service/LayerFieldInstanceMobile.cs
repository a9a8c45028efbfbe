/*
 * Holds one layer field's value for an object, with the object type, field type and field ID
 * beside separate slots for a selected option ID, text, date and boolean.
 */
namespace FM.Service
{
    using System;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class LayerFieldInstanceMobile
    {
        #region Properties
        public CalbedexFmObjectTypeEnum AssignedObjectType { get; set; }
        public LayerFieldTypeEnum LayerFieldType { get; set; }
        public int LayerFieldMasterID { get; set; }
        public int? SelectedValueMasterID { get; set; }
        public string TextValue { get; set; }
        public DateTime? DateValue { get; set; }
        /// <summary>
        /// BoolValue is not nullable, so false cannot be told apart from unset, unlike the nullable
        /// option ID and date slots.
        /// </summary>
        public bool BoolValue { get; set; }
        #endregion
    }
}
