/*
 * One page of rooms: its page number, whether it is the last page, and the rooms on it.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class GetRoomsResponse
    {
        #region Properties
        public int PageNumber { get; set; }
        public bool IsLastPage { get; set; }
        /// <summary>
        /// May be null as well as empty.
        /// </summary>
        public List<RoomInfo> Rooms { get; set; }
        #endregion
    }
}
