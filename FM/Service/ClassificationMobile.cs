/*
 * Describes one classification node with ID, parent ID, name, code, definition and flags for
 * group, products, warranty and meter.
 */
namespace FM.Service
{
	using System.Runtime.Serialization;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ClassificationMobile
    {
        #region Properties
        public int MasterID { get; set; }

        /// <summary>
        /// The hierarchy is held only as this parent ID, not as child lists; when unset it reads as
        /// zero.
        /// </summary>
        public int ParentMasterID { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string Definition { get; set; }

        public bool IsGroup { get; set; }

        [DataMember(IsRequired = false)]
        public bool ShowProducts { get; set; }

        [DataMember(IsRequired = false)]
        public bool ShowWarranty { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsMeter { get; set; }

		#endregion
	}
}
