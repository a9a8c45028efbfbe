/*
 * Pairs a time account's MasterID with its Name as a plain data holder with no logic.
 */
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class TimeAccountMobile {

        public int MasterID { get; set; }
        public string Name { get; set; }

    }

}
