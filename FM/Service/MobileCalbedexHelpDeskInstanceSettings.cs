/*
 * Four boolean switches for help desk input: whether a help desk ID, a name and a phone number are
 * required, and whether a help desk ID is included.
 */
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class MobileCalbedexHelpDeskInstanceSettings
    {
        public bool RequireHelpDeskID { get; set; }
        public bool RequireName { get; set; }
        public bool RequirePhoneNumber { get; set; }
        public bool IncludeHelpDeskId { get; set; }
    }
}
