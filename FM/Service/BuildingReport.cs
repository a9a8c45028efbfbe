/*
 * Pairs a building action and master ID with a report view and the building record, like
 * AssetReport but with an action.
 */
namespace FM.Service
{
    using System;
    using System.Reflection;
    
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class BuildingReport
    {
        #region Properties

        public BuildingActionEnum Action { get; set; }
        public int MasterID { get; set; }

        public ViewReport Report { get; set; }
        public BuildingInfo Building { get; set; }

		#endregion
	}
}
