/*
 * Bundles lists of classifications, classification-to-layer-field mappings and disciplines into
 * one object. The empty constructor assigns nothing, so each list stays null until a caller sets
 * it.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class AssetCacheData
    {
        #region Constructors
        public AssetCacheData()
        {
        }
        #endregion

        #region Properties

        public List<ClassificationMobile> Classifications { get; set; }

        /// <summary>
        /// Links classifications to layer fields only through ID pairs, so this list is read
        /// together with Classifications above.
        /// </summary>
        public List<ClassificationLayerFieldMapping> ClassificationMapping { get; set; }

        public List<DisciplineMobile> Disciplines { get; set; }
        #endregion
    }
}
