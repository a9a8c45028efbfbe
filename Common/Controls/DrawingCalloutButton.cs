using System;

namespace Common.Controls
{
    /// <summary>A secondary button of a <see cref="DrawingCallout"/>: its image, automation id and action.</summary>
    public class DrawingCalloutButton
    {
        public string Image { get; set; }

        public string AutomationID { get; set; }

        public Action Click { get; set; }
    }
}
