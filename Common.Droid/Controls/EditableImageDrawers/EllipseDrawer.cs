/*
 * Draws an EllipseShape by converting its top-left and bottom-right corners from local to global
 * coordinates and passing them to DrawOval with the base drawer's Paint.
 */
using Android.Graphics;
using Common.Models;
using System;
using Xamarin.Forms;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;

namespace Common.Droid.Controls.EditableImageDrawers
{
    public class EllipseDrawer : BaseShapeDrawer
    {
        public override BaseShape Shape
        {
            get => Ellipse;
            // Accepts only an EllipseShape and throws ArgumentException for any other shape, so
            // the drawer never holds a mismatched shape.
            set
            {
                if (value is EllipseShape)
                {
                    Ellipse = (EllipseShape)value;
                    return;
                }
                else
                {
                    throw new ArgumentException("Shape of wrong type");
                }
            }
        }

        private EllipseShape Ellipse = new EllipseShape();

        public EllipseDrawer(int distanceThreshold, Color strokeColor, float strokeWidth) : base(distanceThreshold, strokeColor, strokeWidth)
        {
        }

        public override void OnDraw(Canvas canvas)
        {
            // An invalid shape draws nothing.
            if (!Shape.IsValid)
            {
                return;
            }

            var l_topleft = LocalToGlobal(new Point(Ellipse.Left, Ellipse.Top));
            var r_bottomright = LocalToGlobal(new Point(Ellipse.Right, Ellipse.Bottom));
            canvas.DrawOval((float)l_topleft.X, (float)l_topleft.Y, (float)r_bottomright.X, (float)r_bottomright.Y, Paint);
        }
    }
}
