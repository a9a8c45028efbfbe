/*
 * Routing effect that asks for a text shadow. The id passed to the base constructor selects the
 * platform effect, and the properties hold the shadow's radius, offset and color.
 */
using Xamarin.Forms;

namespace Common
{
    public class TextShadowEffect : RoutingEffect
    {
        public TextShadowEffect() : base("Calbedex.TextShadowEffect")
        {
        }

        public float Radius { get; set; }

        public float DistanceX { get; set; }

        public float DistanceY { get; set; }

        public Color Color { get; set; }
    }
}
