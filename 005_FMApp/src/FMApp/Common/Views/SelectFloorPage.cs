using Rg.Plugins.Popup.Pages;

namespace FMApp.Common.Views
{
    /// <summary>The popup over the floor plan in which a floor was chosen; the drawing tree (DrawingSelectionTreePage) took its place.</summary>
    public class SelectFloorPage : PopupPage
    {
    }
}
