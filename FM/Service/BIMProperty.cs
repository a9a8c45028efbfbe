/*
 * Holds one name and value pair, both strings, as used in BIMElement's BaseInfo and Properties
 * lists.
 */
namespace FM.Service
{
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class BIMProperty
    {
        #region Properties
        public string Name { get; set; }
        public string Value { get; set; }
		#endregion
	}
}
