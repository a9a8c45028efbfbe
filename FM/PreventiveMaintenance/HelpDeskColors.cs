/*
 * Shared colour values for the help-desk screens, as a hex string, Xamarin.Forms colours built
 * from hex or RGBA channel values, and two packed uint colours.
 */
using Xamarin.Forms;

namespace FM.PreventiveMaintenance
{
    public static class HelpDeskColors
    {
        public static string CalbedexBlue = "#3e5867";
        public static Color BlueColor = Color.FromHex(CalbedexBlue);

        public static Color TransparentGray = Color.FromRgba(128, 128, 128, 120);

        public static Color LightGray = Color.FromHex("#e9e9e9");

        public static uint BuildingColor = 2566935944;
        public static uint SelectedColor = 2583625728;
    }
}
