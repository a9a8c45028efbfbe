/*
 * Wraps a list of room polygon meshes, which is null until assigned.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Reflection;
    
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class GetRoomPolygonMeshResult
    {
        #region Properties
        public List<RoomPolygonMesh> roomPolygons { get; set; }
        #endregion
    }
}
