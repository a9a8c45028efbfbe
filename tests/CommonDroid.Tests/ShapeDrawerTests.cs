/*
 * Drives BaseShapeDrawer with touch points in a global space that is 100 times the shape's local
 * one. It checks the shapes built in ellipse, free-form and redaction modes.
 */
using Common.Controls;
using Common.Droid.Controls.EditableImageDrawers;
using Common.Models;
using Xunit;
using Color = Android.Graphics.Color;
using Point = Xamarin.Forms.Point;

namespace CommonDroid.Tests
{
    public class ShapeDrawerTests
    {
        static BaseShapeDrawer Drawer(EditMode mode)
        {
            var drawer = BaseShapeDrawer.Create(mode, 10, 12, Color.Red, 2);
            // Local coordinates are the global ones divided by 100, so (80, 60) becomes (0.8,
            // 0.6).
            drawer.GlobalToLocal = p => new Point(p.X / 100, p.Y / 100);
            drawer.LocalToGlobal = p => new Point(p.X * 100, p.Y * 100);
            return drawer;
        }

        [Fact]
        public void AnEllipseSpansTheDragAndIsOrderedWhenTheFingerLifts()
        {
            var drawer = Drawer(EditMode.Ellipse);
            drawer.TouchStart(new Point(80, 60));
            // Dragging up and left from the start gives a box from (20, 10) to (80, 60).
            drawer.TouchMove(new Point(20, 10), new Point(80, 60));
            drawer.TouchUp();

            var ellipse = (EllipseShape)drawer.Shape;
            // After TouchUp the corners are ordered, so Left and Top hold the smaller local
            // values.
            Assert.Equal((0.2, 0.1, 0.8, 0.6), (ellipse.Left, ellipse.Top, ellipse.Right, ellipse.Bottom));
            // (88, 65) lies outside the box (20..80, 10..60) yet counts as contained, while (95,
            // 65) does not, so Contains reaches some way past the shape.
            Assert.True(drawer.Contains(new Point(88, 65)));
            Assert.False(drawer.Contains(new Point(95, 65)));
        }

        [Fact]
        public void AFreeFormTakesAPointOnlyOnceTheFingerHasMovedTheThreshold()
        {
            var drawer = Drawer(EditMode.FreeForm);
            drawer.TouchStart(new Point(10, 10));
            drawer.TouchMove(new Point(15, 14), new Point(10, 10));
            // The move to (15, 14) is about 6.4 from the start and adds no point; the move to (25,
            // 12) adds one.
            drawer.TouchMove(new Point(25, 12), new Point(15, 14));

            Assert.Equal(new[] { new Point(0.1, 0.1), new Point(0.25, 0.12) }, ((FreeFormShape)drawer.Shape).Points);
        }

        [Fact]
        public void ARedactionIsARectangleOfItsOwnMode()
        {
            var drawer = Drawer(EditMode.Redact);
            drawer.TouchStart(new Point(10, 10));
            // A touch without a drag makes no valid shape.
            Assert.False(drawer.Shape.IsValid);
            drawer.TouchMove(new Point(30, 40), new Point(10, 10));

            Assert.Equal(EditMode.Redact, drawer.Shape.ShapeType);
            Assert.True(drawer.Shape.IsValid);
        }
    }
}
