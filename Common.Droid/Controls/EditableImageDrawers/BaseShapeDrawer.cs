/*
 * Base for drawers that build an annotation shape from touch input, draw it and hit-test it.
 * Create picks the concrete drawer for an edit mode. A gesture then runs TouchStart, any number of
 * TouchMove calls and TouchUp, each switching on the runtime type of Shape. Shapes hold local
 * coordinates; the GlobalToLocal and LocalToGlobal delegates convert to and from screen points and
 * must be set before any touch or hit-test call.
 */
using System;
using Android.Graphics;
using Common.Controls;
using Common.Models;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;

namespace Common.Droid.Controls.EditableImageDrawers
{
    public abstract class BaseShapeDrawer
    {
        protected readonly Paint Paint;
        /// <summary>
        /// In global units, since it is compared with points after LocalToGlobal; it is both the
        /// hit-test margin and the minimum step between freeform points.
        /// </summary>
        protected readonly int DistanceThreshold;

        public Func<Point, Point> GlobalToLocal { get; set; }
        public Func<Point, Point> LocalToGlobal { get; set; }

        public abstract BaseShape Shape { get; set; }

        protected BaseShapeDrawer(int distanceThreshold, Color strokeColor, float strokeWidth)
        {
            DistanceThreshold = distanceThreshold;
            Paint = new Paint
            {
                AntiAlias = true,
                Dither = true,
                Color = strokeColor,
                StrokeWidth = strokeWidth,
                StrokeCap = Paint.Cap.Round,
                StrokeJoin = Paint.Join.Round
            };
            Paint.SetStyle(Paint.Style.Stroke);
        }

        /// <summary>
        /// Any mode other than Text, Ellipse and FreeForm goes to RectangleDrawer, which keeps the
        /// mode so it can draw Redact differently; touchSlop becomes the distance threshold.
        /// </summary>
        public static BaseShapeDrawer Create(EditMode mode, int touchSlop, float fontSize, Color strokeColor, float strokeWidth)
        {
            switch (mode)
            {
                case EditMode.Text:
                    return new TextDrawer(touchSlop, fontSize, strokeColor, strokeWidth);
                case EditMode.Ellipse:
                    return new EllipseDrawer(touchSlop, strokeColor, strokeWidth);
                case EditMode.FreeForm:
                    return new FreeFormDrawer(touchSlop, strokeColor, strokeWidth);
                default:
                    return new RectangleDrawer(mode, touchSlop, strokeColor, strokeWidth);
            }
        }

        public abstract void OnDraw(Canvas canvas);

        /// <summary>
        /// Hit-tests the shape's bounding box widened by DistanceThreshold on every side. Text
        /// shapes, and freeform shapes whose IsValid is false, return false unless a subclass
        /// overrides this.
        /// </summary>
        public virtual bool Contains(Point absolutePoint)
        {
            double left, top, right, bottom;
            switch (Shape)
            {
                case FreeFormShape freeForm when freeForm.IsValid:
                    left = right = freeForm.Points[0].X;
                    top = bottom = freeForm.Points[0].Y;
                    foreach (var point in freeForm.Points)
                    {
                        left = Math.Min(left, point.X);
                        right = Math.Max(right, point.X);
                        top = Math.Min(top, point.Y);
                        bottom = Math.Max(bottom, point.Y);
                    }
                    break;
                case EllipseShape ellipse:
                    (left, top, right, bottom) = (ellipse.Left, ellipse.Top, ellipse.Right, ellipse.Bottom);
                    break;
                case RectangleShape rectangle:
                    (left, top, right, bottom) = (rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
                    break;
                default:
                    return false;
            }
            // Min and Max put reversed corners in order before mapping. If the corners map to
            // (10,20) and (50,60) with a threshold of 8, the point (5,30) hits because 5 ≥ 2.
            var topLeft = LocalToGlobal(new Point(Math.Min(left, right), Math.Min(top, bottom)));
            var bottomRight = LocalToGlobal(new Point(Math.Max(left, right), Math.Max(top, bottom)));
            return absolutePoint.X >= topLeft.X - DistanceThreshold && absolutePoint.X <= bottomRight.X + DistanceThreshold
                && absolutePoint.Y >= topLeft.Y - DistanceThreshold && absolutePoint.Y <= bottomRight.Y + DistanceThreshold;
        }

        /// <summary>
        /// Ellipse and rectangle collapse to a zero-size box at the touch point, which anchors Left
        /// and Top as the fixed corner; a freeform shape gets its first point, and text moves its
        /// center there.
        /// </summary>
        public virtual void TouchStart(Point globalPoint)
        {
            var point = GlobalToLocal(globalPoint);
            switch (Shape)
            {
                case FreeFormShape freeForm:
                    freeForm.Points.Add(point);
                    break;
                case EllipseShape ellipse:
                    ellipse.Left = ellipse.Right = point.X;
                    ellipse.Top = ellipse.Bottom = point.Y;
                    break;
                case RectangleShape rectangle:
                    rectangle.Left = rectangle.Right = point.X;
                    rectangle.Top = rectangle.Bottom = point.Y;
                    break;
                case TextShape text:
                    text.Center = point;
                    break;
            }
        }

        public virtual void TouchMove(Point globalPoint, Point previousGlobalPoint)
        {
            var point = GlobalToLocal(globalPoint);
            switch (Shape)
            {
                case FreeFormShape freeForm:
                    // Distance is checked in global units against the last stored point, so a
                    // point closer than the threshold on both axes is dropped; this needs the
                    // point TouchStart added.
                    var last = LocalToGlobal(freeForm.Points[freeForm.Points.Count - 1]);
                    if (Math.Abs(globalPoint.X - last.X) >= DistanceThreshold || Math.Abs(globalPoint.Y - last.Y) >= DistanceThreshold)
                        freeForm.Points.Add(point);
                    break;
                case EllipseShape ellipse:
                    // Only the dragged corner moves, so Right and Bottom may be less than Left and
                    // Top until TouchUp.
                    ellipse.Right = point.X;
                    ellipse.Bottom = point.Y;
                    break;
                case RectangleShape rectangle:
                    rectangle.Right = point.X;
                    rectangle.Bottom = point.Y;
                    break;
                case TextShape text:
                    // Text moves by the local delta between touches rather than snapping to the
                    // finger, e.g. center (100,100), previous (40,40) and current (45,38) give
                    // (105,98).
                    var previous = GlobalToLocal(previousGlobalPoint);
                    text.Center = new Point(text.Center.X + point.X - previous.X, text.Center.Y + point.Y - previous.Y);
                    break;
            }
        }

        /// <summary>
        /// Orders each edge pair so Left ≤ Right and Top ≤ Bottom; freeform and text shapes are
        /// left as they are.
        /// </summary>
        public virtual void TouchUp()
        {
            switch (Shape)
            {
                case EllipseShape ellipse:
                    (ellipse.Left, ellipse.Right) = (Math.Min(ellipse.Left, ellipse.Right), Math.Max(ellipse.Left, ellipse.Right));
                    (ellipse.Top, ellipse.Bottom) = (Math.Min(ellipse.Top, ellipse.Bottom), Math.Max(ellipse.Top, ellipse.Bottom));
                    break;
                case RectangleShape rectangle:
                    (rectangle.Left, rectangle.Right) = (Math.Min(rectangle.Left, rectangle.Right), Math.Max(rectangle.Left, rectangle.Right));
                    (rectangle.Top, rectangle.Bottom) = (Math.Min(rectangle.Top, rectangle.Bottom), Math.Max(rectangle.Top, rectangle.Bottom));
                    break;
            }
        }
    }
}
