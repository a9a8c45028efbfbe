/*
 * Maps building actions to translated menu labels and back through one ordered list that is the
 * single source of labels and sort rank. Actions missing from the list get the "Unknown action"
 * label, map back as None and sort last.
 */
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using FM.Service;
using FMApp.DependencyServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FMApp.Common.Helpers
{
    public static class BuildingUtilities
    {
        public static string GetDisplayName(this BuildingActionEnum action) {
            var displayName = Actions.FirstOrDefault(x => x.Item1 == action)?.Item2;

            return displayName ?? L.T("Unknown action");
        }

        public static BuildingActionEnum DisplayNameToAction(string displayName) => Actions.FirstOrDefault(x => x.Item2 == displayName)?.Item1 ?? BuildingActionEnum.None;

        /// <summary>
        /// OrderBy is stable, so equal ranks keep input order; e.g. [None, EditBuilding] ranks
        /// int.MaxValue and 0 and yields the "Edit Building" label, then "Unknown action".
        /// </summary>
        public static string[] GetSortedList(List<BuildingActionEnum> actions) => actions.OrderBy(GetSortOrder).Select(x => GetDisplayName(x)).ToArray();

        private static int GetSortOrder(BuildingActionEnum action) {
            var item = Actions.FirstOrDefault(x => x.Item1 == action);
            if (item == null)
                return int.MaxValue;

            return Actions.IndexOf(item);
        }

        /// <summary>
        /// Labels are translated once, when this static list is first initialised; list position is
        /// the sort rank.
        /// </summary>
        static List<Tuple<BuildingActionEnum, string>> Actions = new List<Tuple<BuildingActionEnum, string>>
        {
            new Tuple<BuildingActionEnum, string>(BuildingActionEnum.EditBuilding, L.T("Edit Building")),
        };
    }
}
