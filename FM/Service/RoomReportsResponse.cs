/*
 * One page of room reports: the page number, whether it is the last page, and that page's
 * RoomReport list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class RoomReportsResponse
    {
        public int PageNumber { get; set; }
        public Boolean IsLastPage { get; set; }
        public List<RoomReport> Rooms { get; set; }
    }
}
