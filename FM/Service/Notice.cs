/*
 * A titled message with body text and a timestamp; ObjectHistoryAndData carries a list of them.
 */
using System;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class Notice
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
