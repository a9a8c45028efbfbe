/*
 * Maps asset menu actions to translated labels and icons, and back, using one ordered table. The
 * table's order is also the menu order: GetSortedList sorts actions by their position in it and
 * then turns them into labels. DisplayNameToAction and DisplayNameToImage turn a picked label back
 * into its action and icon. Labels are translated once, when the static table is built, so the
 * reverse lookups match only those exact strings.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using FM.Assets.Caching;
using FM.PreventiveMaintenance.Utilities;

namespace FMApp.Assets.Utilities
{
    public static class AssetUtilities
    {
        /// <summary>
        /// Entry order sets the sort index in GetSortOrder, from Edit at 0 to Remove at 8. None has
        /// no entry.
        /// </summary>
        static List<System.Tuple<AssetMobileAction, string>> Actions = new List<System.Tuple<AssetMobileAction, string>>
        {
            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.Edit, L.T("Edit asset")),

            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.AddReading, L.T("Add reading")),
            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.AddWorkOrder, L.T("Add work order")),
            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.AddTicket, L.T("Add ticket")),

            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.WorkOrders, L.T("Show work order history")),
            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.CheckLists, L.T("Show upcoming work orders")),
            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.Recurrings, L.T("Show recurring work orders")),
            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.ServiceAgreements, L.T("Show service agreements")),

            new System.Tuple<AssetMobileAction, string>(AssetMobileAction.Remove, L.T("Delete asset")),
        };

        public static string GetDisplayName(this AssetMobileAction action)
        {
            var result = Actions.FirstOrDefault(x => x.Item1 == action);
            // Any action without an entry, such as None, gets the translated "Unknown action"
            // label.
            return result?.Item2 ?? L.T("Unknown action");
        }

        public static AssetMobileAction DisplayNameToAction(string displayName)
        {
            // Labels are compared as exact, case-sensitive strings, and the first matching entry
            // wins.
            var result = Actions.FirstOrDefault(x => x.Item2 == displayName);
            // Tuple is a reference type, so an unmatched label gives a null result and falls back
            // to None.
            return result?.Item1 ?? AssetMobileAction.None;
        }

        public static ImageStruct DisplayNameToImage(string displayName)
        {
            var action = DisplayNameToAction(displayName);
            // Edit, Remove, None and unmatched labels have no case here and reach default.
            switch (action)
            {
                // The add actions share the green compose icon. The listing actions below are
                // marked Secondary and drawn in black.
                case AssetMobileAction.AddReading:      return new ImageStruct {ImageSource = "ComposeFAB.png",       ImageColor = Xamarin.Forms.Color.Green };
                case AssetMobileAction.AddTicket:       return new ImageStruct {ImageSource = "ComposeFAB.png",        ImageColor = Xamarin.Forms.Color.Green };
                case AssetMobileAction.AddWorkOrder:    return new ImageStruct {ImageSource = "ComposeFAB.png",         ImageColor = Xamarin.Forms.Color.Green };
                case AssetMobileAction.WorkOrders:      return new ImageStruct {ImageSource = "InboxSmall.png",         Secondary = true, ImageColor = Xamarin.Forms.Color.Black};
                case AssetMobileAction.ServiceAgreements:   return new ImageStruct {ImageSource = "Document.png",            Secondary = true, ImageColor = Xamarin.Forms.Color.Black};
                case AssetMobileAction.Recurrings:      return new ImageStruct {ImageSource = "RecurringWorkOrder.png", Secondary = true, ImageColor = Xamarin.Forms.Color.Black};
                case AssetMobileAction.CheckLists:      return new ImageStruct {ImageSource = "ScheduledWorkOrder.png", Secondary = true, ImageColor = Xamarin.Forms.Color.Black};
                
                default:
                    // Returns default(ImageStruct), with no image source set.
                    return default(ImageStruct);
            }
        }

        public static string[] GetSortedList(List<AssetMobileAction> actions)
        {
            // A null list throws here. An empty list gives an empty array.
            if (!actions.Any())
                return new string[0];

            // OrderBy is stable and keeps duplicates. Example: [Remove, Edit, AddTicket] has
            // indices 8, 0 and 3, so it becomes "Edit asset", "Add ticket", "Delete asset".
            // Actions not in the table sort last and show "Unknown action".
            return actions.OrderBy(GetSortOrder)
                .Select(x => x.GetDisplayName())
                .ToArray();
        }

        static int GetSortOrder(AssetMobileAction action)
        {
            var result = Actions.FirstOrDefault(x => x.Item1 == action);
            if (result == null)
                return int.MaxValue;

            // IndexOf finds this same tuple instance, so it returns the entry's position in the
            // table.
            return Actions.IndexOf(result);
        }
    }
}
