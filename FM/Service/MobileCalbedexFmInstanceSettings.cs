/*
 * Groups instance settings for the mobile client: the CalbedexIDUrl address, a RealmID, texts and
 * a link for an external login screen, and an optional language.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class MobileCalbedexFmInstanceSettings
    {
        public string CalbedexIDUrl { get; set; }
        public int RealmID { get; set; }
        public string ExternalLoginUrl { get; set; }
        public string ExternalLoginButtonText { get; set; }
        public string ExternalLoginGreeting { get; set; }
        public string ExternalLoginHelperText { get; set; }
        public string ExternalLoginHelperLink { get; set; }
        /// <summary>
        /// Optional; stays null when absent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Language { get; set; }
    }
}
