/*
 * Holds one latitude and longitude point as doubles, as used in BuildingInfo's Coordinates list.
 */
namespace FM.Service
{
    using System.Reflection;
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class Coordinate
    {
        #region Properties
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        #endregion
    }
}
