using System;

namespace Common.Controls
{
    /// <summary>The drawing side of a <see cref="SphericalView"/>: shown or hidden, and asked to draw again.</summary>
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
