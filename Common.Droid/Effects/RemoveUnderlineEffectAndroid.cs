/*
 * Hides an Android entry's underline by making the native EditText background transparent when the
 * effect attaches.
 */
using Android.Graphics;
using Android.Widget;
using Common;
using System;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.Effects
{
    public class RemoveUnderlineEffectAndroid : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // Controls that are not an EditText are left as they are.
                if (!(Control is EditText editText))
                    return;

                editText.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Nothing is restored on detach, so the background stays transparent.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
