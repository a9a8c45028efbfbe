using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    /// <summary>
    /// Context sent with each request: authentication, module, client identity and version, server
    /// URL and method names.
    /// </summary>
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class RequestInfo
    {
        public string Authentication { get; set; }
        public CalbedexFmModuleEnum Module { get; set; }
        public string ClientSoftwareName { get; set; } // Displays as UserAgent in pmweb. Each device will identify itself differently than the other devices. Web has its own identification of client software. Used only for external web access (WebParts on static and variable pages), toolbar, Webbrowser, pmweb and classic web ie BrowseControl. Can be a short internal name such as 'CalbedexFM Toolbar'.
        public string ClientSoftwareVersion { get; set; } // Just the build number
        [DataMember(IsRequired = false)]
        public string ClientSoftwareDisplayVersion { get; set; } // major.minor
        [DataMember( IsRequired = false )]
        public string MobilePlatform { get; set; }
        /// <summary>
        /// Optional parsed client version. It may be null when omitted, so check it before use.
        /// </summary>
        [DataMember( IsRequired = false )]
        public VersionParser ClientVersion { get; set; }
        // cleint server url
        public string Url { get; set; }
        public string CustomerId { get; set; }
        /// <summary>
        /// Both method-name fields are optional and may be null when omitted.
        /// </summary>
        [DataMember( IsRequired = false )]
        public string FullRequestMethodName { get; set; }
        [DataMember( IsRequired = false )]
        public string ShortRequestMethodName { get; set; }
    }
}
