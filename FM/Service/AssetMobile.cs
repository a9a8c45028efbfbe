/*
 * Holds the full record of one asset: identity, classification and discipline, building, floor,
 * room and drawing placement, photos, layer field values, product, warranty and meter data, task
 * flags and geographic position. Action and IsEditable sit beside the data, so one object carries
 * both the asset and what is to be done with it. The empty constructor assigns nothing, leaving
 * every list and nested object null and every number at zero.
 */
namespace FM.Service
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;
    
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class AssetMobile
    {
        //Constructor
        public AssetMobile()
        {
        }

        #region Properties

        /// <summary>
        /// Names the operation requested for this asset; when unset it holds the enum's zero value.
        /// </summary>
        [DataMember(IsRequired = false)]
        public AssetActionEnum Action { get; set; }
        [DataMember(IsRequired = false)]
        public bool IsEditable { get; set; }

        /// <summary>
        /// GUID is a plain string, so nothing here checks its format.
        /// </summary>
        public string GUID { get; set; }
        public int MasterID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int ClassificationMasterID { get; set; }

        /// <summary>
        /// This single discipline ID sits beside the DisciplineMasterIDs list further down; the two
        /// are set separately and nothing here keeps them in step.
        /// </summary>
        public int DisciplineMasterID { get; set; }

        public int RelatedBuildingMasterID { get; set; }

        public int RelatedRoomMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public string Detail { get; set; }

        public List<MobilePhoto> Photos { get; set; }

        public List<LayerFieldInstanceMobile> LayerData { get; set; }

        public string BuildingName { get; set; }

        public string RoomName { get; set; }

        [DataMember(IsRequired = false)]
        public int RelatedFloorMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public int RelatedDrawingMasterID { get; set; }

        /// <summary>
        /// MapX and MapY are kept apart from Latitude and Longitude; both pairs default to 0.0,
        /// which cannot be told apart from a real zero coordinate.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double MapX { get; set; }

        [DataMember(IsRequired = false)]
        public double MapY { get; set; }

        /// <summary>
        /// ProductMasterID and the Product object are set independently, so one can be present
        /// without the other.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int ProductMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public ProductMobile Product { get; set; }

        /// <summary>
        /// The dates are nullable, so null means no date rather than a default DateTime.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime? InstallationDate { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime? WarrantyStartDate { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime? WarrantyEndDate { get; set; }

        /// <summary>
        /// WarrantyEndDateDisplay and RemainingWarranty are separate stored values; nothing here
        /// derives them from WarrantyEndDate.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime? WarrantyEndDateDisplay { get; set; }

        [DataMember(IsRequired = false)]
        public string RemainingWarranty { get; set; }

        [DataMember(IsRequired = false)]
        public MeterMobile Meter { get; set; }

        [DataMember(IsRequired = false)]
        public bool HasCompletedTasks { get; set; }

        [DataMember(IsRequired = false)]
        public bool HasUpcomingTasks { get; set; }

        [DataMember(IsRequired = false)]
        public HelpdeskObjectInfo HelpdeskObject { get; set; }

        [DataMember(IsRequired = false)]
        public List<int> DisciplineMasterIDs { get; set; }

        [DataMember(IsRequired = false)]
        public bool PlacementChanged { get; set; }

        /// <summary>
        /// ExternalID and ElementID are strings here, unlike the integer ExternalID on BIMElement.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ExternalID { get; set; }

        [DataMember(IsRequired = false)]
        public string ElementID { get; set; }

        [DataMember(IsRequired = false)]
        public double Latitude { get; set; }

        [DataMember(IsRequired = false)]
        public double Longitude { get; set; }

        [DataMember(IsRequired = false)]
        public int RelatedLotMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public bool HasServiceAgreements { get; set; }

        [DataMember(IsRequired = false)]
        public bool HasRecurringWorkOrders { get; set; }

        [DataMember(IsRequired = false)]
        public PlacementImages PlacementImages { get; set; }

        #endregion
    }
}
