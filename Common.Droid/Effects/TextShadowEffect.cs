/*
 * Applies a shared text shadow on Android. When attached to a TextView, it finds the element's
 * Common.TextShadowEffect and copies that effect's radius, offsets and color into the view's
 * shadow layer.
 */
using Android.Graphics;
using Android.Widget;
using Common;
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.Effects
{
	internal class TextShadowEffect:PlatformEffect
	{
		protected override void OnAttached()
		{
			// Any exception during attach is caught, and the text is shown without a shadow.
			try
			{
				var label = Control as Android.Widget.TextView;
				if (label != null)
				{
					// If several shadow effects are attached, only the first one is used.
					var eff = (Common.TextShadowEffect)Element.Effects.FirstOrDefault(e => e is Common.TextShadowEffect);
					if (eff != null)
					{
                        float radius = eff.Radius;
                        float distanceX = eff.DistanceX;
                        float distanceY = eff.DistanceY;
                        var color = eff.Color.ToAndroid();

                        label.SetShadowLayer(radius, distanceX, distanceY, color);
                    }
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Detaching leaves the shadow layer on the view.
		/// </summary>
		protected override void OnDetached()
		{
		}
	}
}
