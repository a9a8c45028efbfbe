using Common.Controls;

namespace Common.Models
{
    /// <summary>
    /// A mark drawn on a photo; its coordinates are fractions of the photo's width and height.
    /// </summary>
    public abstract class BaseShape
    {
        public abstract EditMode ShapeType { get; }

        /// <summary>Whether there is anything to draw.</summary>
        public abstract bool IsValid { get; }
    }
}
