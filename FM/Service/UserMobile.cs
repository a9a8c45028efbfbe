/*
 * Carries a user's identity together with the settings and permissions that shape what the mobile
 * side offers them. These include feature switches and access and edit rights for help desk,
 * preventive maintenance, building parts, space management and drawings. They also include QR and
 * time-registration options and company dispatcher and approval settings. All members are flat
 * auto-properties with no logic, and optional ones fall back to false, 0 or null when absent.
 */
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace FM.Service
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class UserMobile
    {
        [DataMember(IsRequired = false)]
        public bool ARModeEnabled { get; set; }
        [DataMember(IsRequired = false)]
        public bool SupplierCommentEnabled { get; set; }
        [DataMember(IsRequired = false)]
        public bool AllowEditMeters { get; set; }
        [DataMember(IsRequired = false)]
        public bool HasInventoryManagement { get; set; }
        /// <summary>
        /// MultiAccountLimit is a plain int that reads as 0 when not sent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int MultiAccountLimit { get; set; }

        public string Email { get; set; }
        public string Name { get; set; }
        public int MasterID { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// IsExternalMobileUser carries no DataMember attribute, and like every bool here it
        /// defaults to false.
        /// </summary>
        public bool IsExternalMobileUser { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsDispatcher { get; set; }

        [DataMember(IsRequired = false)]
        public bool CompanyHasDispatcher { get; set; }
        [DataMember(IsRequired = false)]
        public bool CompanyRequiresApproval { get; set; }
        [DataMember(IsRequired = false)]
        public int CompanyUserMasterId { get; set; }


        [DataMember(IsRequired = false)]
        public int NumberOfLayerfieldsOnBuilding { get; set; }
        public bool HasBuildingParts { get; set; }
        public bool HasPreventiveMaintenance { get; set; }
        /// <summary>
        /// Access and edit rights are separate flags, and nothing here makes AllowEditHelpDesk
        /// imply HasHelpdeskAccess, so each must be checked on its own.
        /// </summary>
        public bool HasHelpdeskAccess { get; set; }
        public bool AllowEditPreventiveMaintenance { get; set; }
        public bool AllowEditHelpDesk { get; set; }
        public bool AllowEditBuildingParts { get; set; }

        public bool IsPreventiveMaintenanceAdmin { get; set; }
        public bool IsHelpDeskAdmin { get; set; }

        public bool IsHelpdeskQrEnabled { get; set; }
        public bool IsPreventiveMaintenanceQrEnabled { get; set; }


        public bool IncludeInvoices { get; set; }

        public bool UseProjectForBudgetAndInvoice { get; set; }
        public bool UseProjectForAllWorkorders { get; set; }

        /// <summary>
        /// Both custom task-completion texts are null when not sent, so any code that shows them
        /// must handle null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string TaskCompletion_CustomLabel { get; set; }
        [DataMember(IsRequired = false)]
        public string TaskCompletion_CustomButton { get; set; }


        [DataMember(IsRequired = false)]
        public bool HasSpaceManagementAccess { get; set; }
        [DataMember(IsRequired = false)]
        public bool AllowSpaceManagement { get; set; }

        [DataMember(IsRequired = false)]
        public bool HasDrawingAccess { get; set; }
        /// <summary>
        /// SiteID and SiteRightsID are plain ints that read as 0 when absent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int SiteID { get; set; }

        [DataMember(IsRequired = false)]
        public int SiteRightsID { get; set; }

        /// <summary>
        /// TimeRegistrationRequired, IsTimeAccountRequired and
        /// ShowTimeRegistrationAndCommentOnComplete are independent flags, and none implies another
        /// here.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool TimeRegistrationRequired { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsTimeAccountRequired { get; set; }

        [DataMember(IsRequired = false)]
        public bool ShowTimeRegistrationAndCommentOnComplete { get; set; }

        [DataMember(IsRequired = false)]
        public bool AllowEditBuildingMass { get; set; }
        [DataMember(IsRequired = false)]
        public bool IsQRCheckInEnabled { get; set; }

        /// <summary>
        /// ModelsRequiringCameraFix starts null, so code matching against it must handle null as
        /// well as an empty list.
        /// </summary>
        [DataMember(IsRequired = false)]
        public System.Collections.Generic.List<string> ModelsRequiringCameraFix { get; set; }

        [DataMember(IsRequired = false)]
        public bool UseAccountForAllWorkOrders { get; set; }

    }
}
