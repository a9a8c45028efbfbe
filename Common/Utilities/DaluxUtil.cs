/*
 * Passes each member straight to its CalbedexUtil counterpart, so callers of either class get the
 * same colours, error reporting and word search.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Utilities
{
    // The name CalbedexUtil had before; older code still uses it
    public static class DaluxUtil
    {
        public static Color DaluxGreenColor => CalbedexUtil.CalbedexGreenColor;
        public static Color DaluxBackgroundColor => CalbedexUtil.CalbedexBackgroundColor;
        public static Color CardValueColor => CalbedexUtil.CardValueColor;
        public static Color CardUndefinedValueColor => CalbedexUtil.CardUndefinedValueColor;
        public static uint InfoColorUint => ToUint(CalbedexUtil.InfoColor);

        public static void ReportError(Exception exception, params string[] info) => CalbedexUtil.ReportError(exception, info);

        /// <summary>
        /// Calls the extension overload with no extra info.
        /// </summary>
        public static void ReportError(Exception exception) => CalbedexUtil.ReportError(exception);

        public static void ReportError(Task task) => CalbedexUtil.ReportError(task);

        public static void ReportError(string error) => CalbedexUtil.ReportError(error);

        public static bool ContainsWords(string searchString, params string[] texts) => CalbedexUtil.ContainsWords(searchString, texts);

        static uint ToUint(Color color)
        {
            // Packs the colour as ARGB, eight bits per channel from alpha down to blue. Each
            // channel from 0 to 1 is scaled to 0–255 and truncated, so opaque white gives
            // 0xFFFFFFFF.
            return ((uint)(color.A * 255) << 24) | ((uint)(color.R * 255) << 16) | ((uint)(color.G * 255) << 8) | (uint)(color.B * 255);
        }
    }
}
