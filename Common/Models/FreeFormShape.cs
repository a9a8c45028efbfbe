/*
 * Describes a free-form shape as a list of points, valid once it holds at least one.
 */
using System.Collections.Generic;
using Common.Controls;
using Xamarin.Forms;

namespace Common.Models
{
    public class FreeFormShape : BaseShape
    {
        public List<Point> Points { get; } = new List<Point>();

        public override EditMode ShapeType => EditMode.FreeForm;

        public override bool IsValid => Points.Count > 0;
    }
}
