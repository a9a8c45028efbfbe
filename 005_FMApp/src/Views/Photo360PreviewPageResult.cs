using Common.Controls;
using Common.Models;

namespace FMApp.Views
{
    public class Photo360PreviewPageResult
    {
        public PhotoFile Photo { get; set; }

        /// <summary>The callout the photo is registered at.</summary>
        public DrawingCalloutItem Item { get; set; }
    }
}
