/*
 * Describes one entry in an asset grouping, either a header or a classification with a count.
 */
namespace FM.Service
{
    using System.Reflection;
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class AssetFolder
    {
        #region Properties
        public string Name { get; set; }

        /// <summary>
        /// Count is kept as text, not a number, so any arithmetic on it needs parsing first.
        /// </summary>
        public string Count { get; set; }

        public bool IsHeader { get; set; }

        public string ClassificationCode { get; set; }

        public int ClassificationMasterId { get; set; }
        #endregion

    }
}
