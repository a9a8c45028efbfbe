/*
 * Mutable value type holding an image source, a color and a secondary flag, copied on assignment.
 */
using Xamarin.Forms;

namespace FM.PreventiveMaintenance.Utilities
{
    public struct ImageStruct
    {
        public string ImageSource;
        public Color ImageColor;
        public bool Secondary;
    }
}
