/*
 * Holds the edge coordinates and edit mode of a rectangle-type annotation.
 */
using Common.Controls;
using Common.Models;

namespace Common.Droid.Controls.EditableImageDrawers
{
    public class RectangleShape : BaseShape
    {
        private readonly EditMode shapeType;

        public RectangleShape(EditMode shapeType)
        {
            this.shapeType = shapeType;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public override EditMode ShapeType => shapeType;

        /// <summary>
        /// False while the box has zero width or height, as right after TouchStart collapses it to
        /// a point.
        /// </summary>
        public override bool IsValid => Right != Left && Bottom != Top;
    }
}
