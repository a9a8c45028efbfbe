/*
 * Draws a rectangle-type shape for whichever edit mode created it: Redact as a solid black fill,
 * every other mode with the base class's stroke.
 */
using System;
using Android.Graphics;
using Common.Controls;
using Common.Models;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;

namespace Common.Droid.Controls.EditableImageDrawers
{
    public class RectangleDrawer : BaseShapeDrawer
    {
        private readonly Paint FillPaint = new Paint { Color = Color.Black };
        private RectangleShape Rectangle;

        public override BaseShape Shape
        {
            get => Rectangle;
            // Rejects any shape that is not a RectangleShape, null included, so OnDraw can rely on
            // the field's type.
            set => Rectangle = value as RectangleShape ?? throw new ArgumentException("Shape of wrong type");
        }

        public RectangleDrawer(EditMode mode, int distanceThreshold, Color strokeColor, float strokeWidth) : base(distanceThreshold, strokeColor, strokeWidth)
        {
            Rectangle = new RectangleShape(mode);
            FillPaint.SetStyle(Paint.Style.Fill);
        }

        public override void OnDraw(Canvas canvas)
        {
            // Zero width or height, as right after TouchStart, draws nothing.
            if (!Shape.IsValid)
            {
                return;
            }

            // Corners are reordered because during a drag Right and Bottom may still lie left of
            // or above Left and Top.
            var topLeft = LocalToGlobal(new Point(Math.Min(Rectangle.Left, Rectangle.Right), Math.Min(Rectangle.Top, Rectangle.Bottom)));
            var bottomRight = LocalToGlobal(new Point(Math.Max(Rectangle.Left, Rectangle.Right), Math.Max(Rectangle.Top, Rectangle.Bottom)));
            canvas.DrawRect((float)topLeft.X, (float)topLeft.Y, (float)bottomRight.X, (float)bottomRight.Y, Rectangle.ShapeType == EditMode.Redact ? FillPaint : Paint);
        }
    }
}
