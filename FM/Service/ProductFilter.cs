/*
 * Filters products by classification code, with an optional classification MasterID that stays 0
 * when absent.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ProductFilter
    {
        public string ClassificationCode { get; set; }
        [DataMember( IsRequired = false )]
        public int ClassificationMasterID { get; set; }
    }
}
