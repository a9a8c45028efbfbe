/*
 * Per-user remembered choices: the last used building, floor, room, drawing and classification,
 * sort order and the current work order with its start time and position. They are kept through
 * SettingsBase under the prefix given to the constructor.
 */
using System;
using System.Collections.Generic;
using Common.Models;
using RalsaRo.Geometry2D;

namespace FM.Common.Models
{
    public class UserConfig : SettingsBase
    {
        public static UserConfig Instance;

        public bool SettingsMigrated { get; set; }
        public RoomListType RoomListType { get; set; }
        public int _lastUsedBuildingMasterID;
        public int LastUsedBuildingMasterID
        {
            get => _lastUsedBuildingMasterID;
            // Setting a building clears the last room, drawing floor and floor to 0, so assign the
            // building before those; writing the public field directly skips this reset.
            set
            {
                _lastUsedBuildingMasterID = value;
                LastUsedRoomMasterID = 0;
                LastUsedDrawingFloorMasterID = 0;
                LastUsedFloorMasterID = 0;
            }
        }
        public List<int> LastSetDisciplines { get; set; }
        public int LastUsedFloorMasterID { get; set; }
        public int LastUsedRoomMasterID { get; set; }
        public int LastUsedClassificationMasterID { get; set; }
        public int LastUsedDrawingBuildingMasterID { get; set; }
        public int LastUsedDrawingFloorMasterID { get; set; }
        public int LastUsedDrawingMasterID { get; set; }
        
        public bool ReverseSortOrder { get; set; }
        public bool ShownUserPreventivePlanAlert { get; set; }
        /// <summary>
        /// Defaults to -1 rather than 0.
        /// </summary>
        public int CurrentWorkOrderMasterID { get; set; } = -1;

        public bool LastWorkOrderPlacedOnPosition { get; set; } = false;
        public Double2 LastWorkOrderPosition { get; set; }

        public DateTime? CurrentWorkOrderStarted { get; set; }

        public UserConfig(string prefix) :base(typeof(UserConfig))
        {
            Prefix = prefix;
        }
    }
}
