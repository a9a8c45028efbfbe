/*
 * Draws a TextShape centred on its global position using a StaticLayout. After each draw it
 * records a bounding size, which BoundingBox and Contains use for hit tests; before the first draw
 * that size is empty.
 */
using System;
using Android.Graphics;
using Android.Text;
using Common.Droid.Utilities;
using Common.Models;
using Xamarin.Forms;
using Math = System.Math;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;

namespace Common.Droid.Controls.EditableImageDrawers
{
    public class TextDrawer : BaseShapeDrawer
    {
        /// <summary>
        /// Fill paint in the base Paint colour with a semi-transparent black shadow offset by half
        /// a dp, so text stays readable on any image.
        /// </summary>
        private readonly TextPaint TextPaint = null;
        private Size boundingBoxSize = new Size();

        private Rectangle BoundingBox
        {
            get
            {
                var absPos = LocalToGlobal(TextShape.Center);
                var topleftPoint = new Point(absPos.X - (boundingBoxSize.Width / 2), absPos.Y - (boundingBoxSize.Height / 2));

                return new Rectangle(topleftPoint, boundingBoxSize);
            }
        }

        public override BaseShape Shape
        {
            get => TextShape;
            set
            {
                if (value is TextShape)
                {
                    TextShape = (TextShape)value;
                    return;
                }
                else
                {
                    throw new ArgumentException("Shape of wrong type");
                }
            }
        }

        private TextShape TextShape = new TextShape();

        public TextDrawer(int distanceThreshold, float fontSize, Color strokeColor, float strokeWidth) : base(distanceThreshold, strokeColor, strokeWidth)
        {
            TextPaint = new TextPaint();
            TextPaint.AntiAlias = true;
            TextPaint.Dither = true;
            TextPaint.Color = Paint.Color;
            TextPaint.SetStyle(Paint.Style.Fill);
            TextPaint.TextSize = fontSize;
            TextPaint.StrokeWidth = 1;
            TextPaint.SetShadowLayer(1, 0.5f * Utils.GetDpSize(), 0.5f * Utils.GetDpSize(), new Android.Graphics.Color(0, 0, 0, 127));
        }

        public override bool Contains(Point absolutePoint)
        {
            return BoundingBox.Contains(absolutePoint.X, absolutePoint.Y);
        }

        public override void OnDraw(Canvas canvas)
        {
            if (!Shape.IsValid)
            {
                return;
            }

            var absCenter = LocalToGlobal(TextShape.Center);
            var text = TextShape.Text;

            // The layout may wrap at the full canvas width, centres its lines and uses plain line
            // spacing (multiplier 1, no extra).
            StaticLayout lay = new StaticLayout(text, TextPaint, canvas.Width, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);

            canvas.Save();
            // Shifts the canvas so the layout's centre lands on the shape's centre; Save and
            // Restore keep the shift from affecting later drawing.
            float yPos = (float)((absCenter.Y) - (lay.Height / 2d));
            float xPos = (float)((absCenter.X) - (lay.Width / 2d));
            canvas.Translate(xPos, yPos);

            lay.Draw(canvas);
            canvas.Restore();

            Rect bounds = new Rect();
            TextPaint.GetTextBounds(text, 0, text.Length, bounds);
            // Width is capped at the layout width; height is one line's bounds times the line
            // count. With bounds of 200 x 30, two lines, a threshold of 20 and a 1080-wide layout,
            // the box is 220 x 80.
            int width = Math.Min(lay.Width, bounds.Width() + DistanceThreshold);
            int height = bounds.Height() * lay.LineCount + DistanceThreshold;

            boundingBoxSize = new Size(width, height);
        }
    }
}
