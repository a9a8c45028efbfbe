/*
 * Holds a customer's service-centre contact details, receipt text, logo, region and language,
 * along with flags that switch helpdesk, QR, contact, extended info and floor plan features and
 * that require a reporter's name or phone number. The empty constructor assigns nothing, so flags
 * start false and strings, bytes and lists start null.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;
    
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class CustomerData
    {
        #region Constructors
        public CustomerData()
        {
        }
        #endregion

        #region Properties
        public string ServiceCenterName { get; set; }

        public string ServiceCenterAddress { get; set; }

        public string ServiceCenterTelephoneNumber { get; set; }

        public string ServiceCenterEmail { get; set; }

        public string EmergencyServiceTelephoneNumber { get; set; }

        public string ReceiptText { get; set; }

        public bool IncludeComplaint { get; set; }

        /// <summary>
        /// The logo can come as a URL, as raw bytes, or both; each is optional and independent of
        /// the other.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string LogoUrl { get; set; }

        [DataMember(IsRequired = false)]
        public byte[] Logo { get; set; }

        public int RegionMasterId { get; set; }

        /// <summary>
        /// LanguageCode and Language are stored separately, and nothing here keeps them matched.
        /// </summary>
        public string LanguageCode { get; set; }

        public string Language { get; set; }

        public bool IncludeExtendedInfo { get; set; }

        public bool IsQrEnabled { get; set; }

        public bool HasContactInfo { get; set; }

        public bool HasHelpdesk { get; set; }

        public bool RequireName { get; set; }

        public bool RequirePhoneNumber { get; set; }

        [DataMember(IsRequired=false)]
        public bool ShowQRButtonHelpDesk { get; set; }

        /// <summary>
        /// A list of model name strings; null when not sent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<string> ModelsRequiringCameraFix { get; set; }

        [DataMember(IsRequired = false)]
        public bool ShowFloorPlans { get; set; }

		#endregion
	}
}
