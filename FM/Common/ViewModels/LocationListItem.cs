/*
 * List row for the location picker, holding a building or a lot, its distance from the saved
 * position, and its checkmark state.
 */
using Common.Controls;
using Common.Extensions;
using FM.Common.Caching;

namespace FM.Common.ViewModels
{
    public class LocationListItem : ListItem
    {
        public Building Building { get; set; }
        public Lot Lot { get; set; }
        public double Distance { get; set; }
        public string DistanceText { get; set; }
        public AccessoryType Accessory { get; set; }
    }
}
