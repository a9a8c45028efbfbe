/*
 * Links one classification ID to one layer field ID, so a classification with several fields needs
 * one instance per field.
 */
namespace FM.Service
{
    using System.Reflection;
    
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ClassificationLayerFieldMapping
    {
        #region Properties
        public int ClassificationMasterID { get; set; }
        public int LayerFieldMasterID { get; set; }
        #endregion
    }
}
