/*
 * Maps room actions to translated labels and back through one ordered list that also sets the sort
 * order. Unlisted actions get the "Unknown action" label, map back as None and sort after every
 * listed action.
 */
using Common.Utilities;
using FM.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FMApp.Common.Helpers
{
    public static class RoomUtilities
    {
        public static string GetDisplayName(this RoomActionEnum action) {
            var displayName = Actions.FirstOrDefault(x => x.Item1 == action)?.Item2;

            return displayName ?? L.T("Unknown action");
        }

        public static RoomActionEnum DisplayNameToAction(string displayName) => Actions.FirstOrDefault(x => x.Item2 == displayName)?.Item1 ?? RoomActionEnum.None;

        /// <summary>
        /// Ranks come from list position, with int.MaxValue for unlisted actions, and the stable
        /// sort keeps input order among equal ranks; e.g. [None, EditRoom] yields the "Edit room"
        /// label, then "Unknown action".
        /// </summary>
        public static string[] GetSortedList(List<RoomActionEnum> actions) => actions.OrderBy(GetSortOrder).Select(x => GetDisplayName(x)).ToArray();

        private static int GetSortOrder(RoomActionEnum action) {
            var item = Actions.FirstOrDefault(x => x.Item1 == action);
            if (item == null)
                return int.MaxValue;

            return Actions.IndexOf(item);
        }

        static List<Tuple<RoomActionEnum, string>> Actions = new List<Tuple<RoomActionEnum, string>>
        {
            new Tuple<RoomActionEnum, string>(RoomActionEnum.EditRoom, L.T("Edit room")),
        };
    }
}
