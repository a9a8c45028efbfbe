/*
 * Gathers what a building page shows: counts of related assets, work orders, overdue work orders
 * and new tickets, photo URLs and IDs, contact ID lists and floors.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class BuildingPageInfo
    {
        #region Properties

        public int MasterID { get; set; }

        public int RelatedAssets { get; set; }

        public int RelatedWorkOrders { get; set; }

        public int RelatedOverdueWorkOrders { get; set; }

        public int RelatedNewTickets { get; set; }

        /// <summary>
        /// PhotoUrl, FavoritePhotoUrl and the PhotoUrls list are separate members, and no code here
        /// ties PhotoUrls to PhotoMasterIDs by position.
        /// </summary>
        public string PhotoUrl { get; set; }

        [DataMember(IsRequired = false)]
        public string FavoritePhotoUrl { get; set; }

        [DataMember(IsRequired = false)]
        public List<string> PhotoUrls { get; set; }

        [DataMember(IsRequired = false)]
        public List<int> PhotoMasterIDs { get; set; }

        public List<int> RelatedContactPersonMasterIDs { get; set; }

        public List<int> RelatedSuppliersContactPersonMasterIDs { get; set; }

        /// <summary>
        /// Each FloorInfo carries its own building ID and drawing IDs.
        /// </summary>
        public List<FloorInfo> Floors { get; set; }

        #endregion
    }
}
