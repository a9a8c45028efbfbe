/*
 * Carries the confirmed 360 photo and its callout item from the preview page.
 */
using Common.Controls;
using Common.Models;

namespace FMApp.Views
{
    public class Photo360PreviewPageResult
    {
        public PhotoFile Photo { get; set; }

        public DrawingCalloutItem Item { get; set; }
    }
}
