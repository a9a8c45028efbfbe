/*
 * Places a named object of a given type on a drawing at MapX and MapY with a colour, and
 * optionally adds latitude, longitude and a floor ID.
 */
using System;

using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class SignPosition
    {
        public String Name { get; set; }
        public String Detail { get; set; }
        public int MasterID { get; set; }
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public double MapX { get; set; }
        public double MapY { get; set; }
        public int DrawingMasterID { get; set; }
        public uint Color { get; set; }
        /// <summary>
        /// These optional members are plain double and int, so when absent from a message they read
        /// as 0 rather than null.
        /// </summary>
        [DataMember( IsRequired = false )]
        public Double Latitude { get; set; }
        [DataMember( IsRequired = false )]
        public Double Longitude { get; set; }
        [DataMember( IsRequired = false )]
        public int FloorMasterID { get; set; }
    }
}
