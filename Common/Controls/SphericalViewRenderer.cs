/*
 * Holds a visibility flag and lets callers ask, through the RefreshRequested event, for the
 * spherical view to be redrawn.
 */
using System;

namespace Common.Controls
{
    public class SphericalViewRenderer
    {
        public bool IsVisible { get; set; }

        public event EventHandler RefreshRequested;

        public void RequestRefresh()
        {
            RefreshRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
