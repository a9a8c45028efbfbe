/*
 * Identifies an estate by MasterID and name and reports how many rooms it has.
 */
using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class MobileEstate
    {
        public int MasterID { get; set; }
        public string Name { get; set; }
        public int RoomCount { get; set; }
    }
}
