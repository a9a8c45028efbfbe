/*
 * Identifies one discipline by master ID and name, as listed in AssetCacheData's Disciplines.
 */
namespace FM.Service
{
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class DisciplineMobile
    {
        #region Properties
        public int MasterID { get; set; }

        public string Name { get; set; }
        #endregion
    }
}
