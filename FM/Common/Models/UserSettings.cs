/*
 * Per-user permission and feature flags, kept through SettingsBase under the prefix given to the
 * constructor. Most members are plain flags. The rest are read-only values derived from them:
 * whether the user can reach or create any object, how many modules are enabled and whether
 * readings may be added. These change whenever the flags they read change.
 */
using Common.Models;
using FM.Database;

namespace FM.Common.Models
{
    public class UserSettings : SettingsBase
    {
        public bool IsExternal { get; set; }
        public bool IsDispatcher { get; set; }
        public bool CompanyHasDispatcher { get; set; }
        public bool CompanyRequiresApproval { get; set; }
        public int CompanyUserMasterId { get; set; }

        public bool HasBuildingPartsAccess { get; set; }
        public bool HasPreventiveMaintenanceAccess { get; set; }
        public bool HasHelpdeskAccess { get; set; }

        public bool AllowEditPreventiveMaintenance { get; set; }
        public bool AllowEditHelpDesk { get; set; }
        public bool AllowEditBuildingParts { get; set; }
        public bool AllowEditBuildingMass { get; set; }

        public bool IsPreventiveMaintenanceAdmin { get; set; }
        public bool IsHelpDeskAdmin { get; set; }

        public bool IsHelpdeskQrEnabled { get; set; }
        public bool IsPreventiveMaintenanceQrEnabled { get; set; }
        public bool IncludeInvoices { get; set; }

        public bool UseProjectForAllWorkorders { get; set; }
        public bool UseAccountForAllWorkOrders { get; set; }
        public bool UseProjectForBudgetAndInvoice { get; set; }

        public string TaskCompletion_CustomLabel { get; set; }
        public string TaskCompletion_CustomButton { get; set; }

        public bool HasSpaceManagementAccess { get; set; }
        public bool AllowSpaceManagement { get; set; }
        public bool HasDrawingAccess { get; set; }

        public bool TimeRegistrationRequired { get; set; }
        public bool IsTimeAccountRequired { get; set; }
        public bool ShowTimeRegistrationAndCommentOnComplete { get; set; }

        public bool IsQRCheckInEnabled { get; set; }

        /// <summary>
        /// Only the preventive maintenance QR flag controls this; IsHelpdeskQrEnabled has no effect
        /// on it.
        /// </summary>
        public bool ShowQrButton => IsPreventiveMaintenanceQrEnabled;

        public bool NoObjectAccess => !HasPreventiveMaintenanceAccess && !HasBuildingPartsAccess && !HasHelpdeskAccess;
        /// <summary>
        /// True either when none of the three modules is accessible or when none of them may be
        /// edited; for example, help desk access with all three AllowEdit flags false still gives
        /// true.
        /// </summary>
        public bool NoCreationAccess => (!HasPreventiveMaintenanceAccess && !HasBuildingPartsAccess && !HasHelpdeskAccess) || (!AllowEditBuildingParts && !AllowEditHelpDesk && !AllowEditPreventiveMaintenance);

        public bool ARModeEnabled { get; set; }

        public int MultiAccountLimit { get; set; }

        public int NumberOfLayerfieldsOnBuilding { get; set; }

        /// <summary>
        /// Counts only building parts and preventive maintenance access, so the value is 0 to 2;
        /// help desk access never adds to it.
        /// </summary>
        public int ModuleCount
        {
            get
            {
                int moduleCount = 0;
                
                if (HasBuildingPartsAccess)
                {
                    moduleCount++;
                }

                if (HasPreventiveMaintenanceAccess)
                {
                    moduleCount++;
                }

                return moduleCount;
            }
        }

        public bool RequiresCameraFix { get; set; }

        public bool AllowEditMeters { get; set; }
        /// <summary>
        /// Any one of edit rights on building parts, being an external user, or edit rights on
        /// meters is enough.
        /// </summary>
        public bool AllowAddReading => AllowEditBuildingParts || IsExternal || AllowEditMeters;

        public UserSettings(string prefix):base(typeof(UserSettings))
        {
            Prefix = prefix;
        }
    }
}
