/*
 * Data holder pairing an image and an automation ID with a click action.
 */
using System;

namespace Common.Controls
{
    public class DrawingCalloutButton
    {
        public string Image { get; set; }

        public string AutomationID { get; set; }

        public Action Click { get; set; }
    }
}
