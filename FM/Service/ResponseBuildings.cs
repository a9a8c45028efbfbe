/*
 * Response that returns a list of BuildingInfo; the list is null unless assigned.
 */
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ResponseBuildings
    {
        public List<BuildingInfo> Buildings { get; set; }
    }
}
