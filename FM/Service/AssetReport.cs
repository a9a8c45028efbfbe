/*
 * Pairs an asset master ID with a report view and the full asset record; both nested objects
 * default to null.
 */
namespace FM.Service
{
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class AssetReport
    {
        #region Properties

        public int MasterID { get; set; }

        public ViewReport Report { get; set; }

        public AssetMobile Asset { get; set; }

		#endregion
	}
}
