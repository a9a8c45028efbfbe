/*
 * One history entry whose date is already formatted as text, with a topic and a description.
 */
namespace FM.Service
{
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class HistoryItem
    {
        #region Properties
        /// <summary>
        /// DateText is a string, so it sorts as text rather than by date.
        /// </summary>
        public string DateText { get; set; }
        public string Topic { get; set; }
        public string Description { get; set; }
		#endregion
	}
}
