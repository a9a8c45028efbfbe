/*
 * Draws a FreeFormShape as a smoothed path through its points, after converting each point to
 * global coordinates. The path is rebuilt from the shape on every draw and stroked with the base
 * drawer's Paint.
 */
using Android.Graphics;
using Common.Models;
using System;
using Xamarin.Forms;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;

namespace Common.Droid.Controls.EditableImageDrawers
{
    public class FreeFormDrawer : BaseShapeDrawer
    {
        public override BaseShape Shape
        {
            get => FreeForm;
            set
            {
                if (value is FreeFormShape)
                {
                    FreeForm = (FreeFormShape)value;
                    return;
                }
                else
                {
                    throw new ArgumentException("Shape of wrong type");
                }
            }
        }

        private Path activePath = new Path();
        private FreeFormShape FreeForm = new FreeFormShape();

        public FreeFormDrawer(int distanceThreshold, Color strokeColor, float strokeWidth) : base(distanceThreshold, strokeColor, strokeWidth)
        {
        }

        public override void OnDraw(Canvas canvas)
        {
            if (!Shape.IsValid)
            {
                return;
            }

            activePath.Reset();
            float start_x, start_y;
            {
                var start = LocalToGlobal(FreeForm.Points[0]);
                start_x = (float)start.X;
                start_y = (float)start.Y;
            }
            activePath.MoveTo(start_x, start_y);
            foreach (var point in FreeForm.Points)
            {
                var new_point = LocalToGlobal(point);
                float new_x = (float)new_point.X;
                float new_y = (float)new_point.Y;
                // Each point is the control point of a quadratic curve that ends at the midpoint
                // to the next point. For points (0,0) and (10,0), the first curve has zero length
                // and the second ends at (5,0), so the path stops at the midpoint of the last two
                // points.
                activePath.QuadTo(start_x, start_y, (new_x + start_x) / 2, (new_y + start_y) / 2);
                start_x = new_x;
                start_y = new_y;
            }
            canvas.DrawPath(activePath, Paint);
        }
    }
}
