/*
 * Product details: MasterID, name, producer, type name, new price as a double, and a Warranty
 * integer like the one in ProductListItem.
 */
using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class ProductMobile
    {
        public int MasterID { get; set; }
        public string Name { get; set; }
        public string Producer { get; set; }
        public string Typename { get; set; }
        public double NewPrice { get; set; }
        public int Warranty { get; set; }
    }
}
