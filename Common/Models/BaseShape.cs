using Common.Controls;

namespace Common.Models
{
    // Coordinates are fractions of the photo's width and height
    public abstract class BaseShape
    {
        public abstract EditMode ShapeType { get; }

        public abstract bool IsValid { get; }
    }
}
