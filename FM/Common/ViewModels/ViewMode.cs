/*
 * Two view modes; List is 0 and therefore the default.
 */
namespace FM.Common.ViewModels
{
    public enum ViewMode
    {
        List,
        Drawing
    }
}
