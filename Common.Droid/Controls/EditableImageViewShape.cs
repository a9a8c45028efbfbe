/*
 * A transparent overlay view that draws one editable shape through a drawer chosen by edit mode.
 * The view does not handle touches itself: a caller passes global points to TouchStart, TouchMove
 * and TouchUp, and the drawer converts them with the GlobalToLocal and LocalToGlobal functions.
 * Nothing is drawn until a touch starts or a shape is assigned.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Common.Controls;
using Common.Droid.Controls.EditableImageDrawers;
using Common.Models;
using System;
using Xamarin.Forms;
using View = Android.Views.View;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;

namespace Common.Droid.Controls
{
    public class EditableImageViewShape : View
    {
        public const float TEXT_SIZE = 22;

        private int touchSlop;
        private Point PreviousPoint;
        private EditMode mode;
        private BaseShapeDrawer shapeDrawer;
        private float fontSize;

        public Func<Point, Point> GlobalToLocal;
        public Func<Point, Point> LocalToGlobal;
        /// <summary>
        /// Requires a non-null value. It swaps in a new drawer for the shape's type before
        /// assigning, so the edit mode always matches the shape.
        /// </summary>
        public BaseShape Shape { get => shapeDrawer?.Shape; set { SetEditMode(value.ShapeType); shapeDrawer.Shape = value; ShouldDraw = true; Invalidate(); } }
        /// <summary>
        /// Throws InvalidCastException unless the current shape is a TextShape.
        /// </summary>
        public TextShape TextShape { get => (TextShape)Shape; }

        private bool ShouldDraw;
        private readonly Color strokeColor;
        private readonly float strokeWidth;
        private bool allowDrawing = true;

        public EditableImageViewShape(Context context, Func<Point,Point> globalToLocal, Func<Point,Point> localToGlobal, Color strokeColor, float strokeWidth) : base(context)
        {
            GlobalToLocal = globalToLocal;
            LocalToGlobal = localToGlobal;
            this.strokeColor = strokeColor;
            this.strokeWidth = strokeWidth;

            Init();
        }

        private void Init()
        {
            Clickable = true;
            Focusable = true;
            FocusableInTouchMode = true;
            ViewConfiguration config = ViewConfiguration.Get(Context);
            // Twice the system touch slop, handed to every drawer that SetEditMode creates.
            touchSlop = 2 * config.ScaledTouchSlop;
            fontSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, TEXT_SIZE, Resources.DisplayMetrics);
            SetEditMode(EditMode.Rectangle);
        }

        public void SetEditMode(EditMode mode)
        {
            this.mode = mode;

            // Each call builds a fresh drawer, dropping the previous one together with its shape,
            // and passes on the current converters.
            shapeDrawer = BaseShapeDrawer.Create(mode, touchSlop, fontSize, strokeColor, strokeWidth);
            shapeDrawer.GlobalToLocal = GlobalToLocal;
            shapeDrawer.LocalToGlobal = LocalToGlobal;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            
            canvas.DrawColor(Android.Graphics.Color.Transparent);

            if (ShouldDraw)
            {
                shapeDrawer.OnDraw(canvas);
            }
        }

        public bool TouchStart(Point globalPoint, bool forceAllow = false)
        {
            PreviousPoint = globalPoint;
            if (allowDrawing || forceAllow)
            {
                shapeDrawer.TouchStart(globalPoint);
                ShouldDraw = true;
                Invalidate();
            }

            return true;
        }

        public bool TouchMove(Point point, bool forceAllow = false)
        {
            if (allowDrawing || forceAllow)
            {
                shapeDrawer.TouchMove(point, PreviousPoint);
                Invalidate();
            }

            // Updated even when drawing is blocked, so the next move is paired with the latest
            // point.
            PreviousPoint = point;
            return true;
        }

        public bool TouchUp(Point point)
        {
            shapeDrawer.TouchUp();
            // Once the first stroke ends, TouchStart and TouchMove reach the drawer only when
            // forceAllow is passed.
            allowDrawing = false;
            Invalidate();

            return false;
        }

        public bool ContainsPoint(Point absolutePoint)
        {
            return shapeDrawer.Contains(absolutePoint);
        }
    }
}
