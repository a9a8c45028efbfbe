// Stands in for MR.Gestures' gesture event arguments.
using System;
using System.Linq;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class BaseGestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }

        public bool Cancelled { get; set; }

        public IGestureAwareControl Sender { get; set; }

        /// <summary>The touch points, relative to the view.</summary>
        public Point[] Touches { get; set; } = new Point[0];

        /// <summary>The view's position on the screen.</summary>
        public Rectangle ViewPosition { get; set; }

        public int NumberOfTouches => Touches.Length;

        public virtual Point Center => Touches.Length == 0 ? new Point(double.NaN, double.NaN) : new Point(Touches.Average(t => t.X), Touches.Average(t => t.Y));
    }

    public class DownUpEventArgs : BaseGestureEventArgs
    {
        public int[] TriggeringTouches { get; set; } = new int[0];
    }

    public class TapEventArgs : BaseGestureEventArgs
    {
        public int NumberOfTaps { get; set; }
    }

    public class LongPressEventArgs : TapEventArgs
    {
        public long Duration { get; set; }
    }
}
