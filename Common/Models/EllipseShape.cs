/*
 * Describes an ellipse by its bounding box edges; it is valid only with nonzero width and height,
 * so reversed edges still pass.
 */
using Common.Controls;

namespace Common.Models
{
    public class EllipseShape : BaseShape
    {
        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public override EditMode ShapeType => EditMode.Ellipse;

        public override bool IsValid => Right != Left && Bottom != Top;
    }
}
