/*
 * Wraps an asset for a selectable list, adding a Checked flag that the row displays as a
 * check-mark accessory.
 */
using Common.Extensions;
using FM.Service;

namespace FMApp.Common.ViewModels
{
    public class AssetListItem : AssetItem
    {
        public bool Checked
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Derived from Checked on every read, so a change of Checked alone decides whether a check
        /// mark shows.
        /// </summary>
        public AccessoryType Accessory
        {
            get
            {
                if (!Checked)
                {
                    return AccessoryType.None;
                }
                return AccessoryType.CheckMark;
            }
        }

        /// <summary>
        /// Copies only the listed fields from the source asset; any other AssetItem members keep
        /// their defaults.
        /// </summary>
        public static AssetListItem From(AssetItem e, bool @checked)
        {
            return new AssetListItem()
            {
                Checked = @checked,
                Detail = e.Detail,
                MasterID = e.MasterID,
                Name = e.Name,
                Placement = e.Placement,
                Classification = e.Classification,
				HelpdeskInfo = e.HelpdeskInfo
            };
        }
    }
}
