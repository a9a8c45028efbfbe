using System;
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class RoomPolygonMesh
    {
        /// <summary>
        /// Example: two vertices give six entries in points. The count must stay a multiple of
        /// three.
        /// </summary>
        public int roomMasterID { get; set; }

        // List of structs of geometry coordinates with order X1,Y1,Z1,X2,Y2,Z2,...Xn,Yn,Zn
        public List<Double> points { get; set; }

        // List of structs of indices with order I1,I2,I3,I4,...In
        public List<int> indices { get; set; }
    }
}
