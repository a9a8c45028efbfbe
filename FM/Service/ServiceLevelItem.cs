/*
 * A service level entry with name, description and a video URL; ObjectHistoryAndData carries a
 * list of them.
 */
using System;
using System.Reflection;


namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ServiceLevelItem
    {
        public String Name { get; set; }

        public String Description { get; set; }
        public String VideoURL { get; set; }


    }
}
