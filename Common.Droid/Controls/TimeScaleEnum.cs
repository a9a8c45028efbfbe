/*
 * Two time scales, hours and minutes, with explicit values 1 and 2.
 */
using Android.Views;
using Android.Widget;
using Android.Content;
using Common.Droid.Utilities;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Common.Controls;

namespace Common.Droid.Controls
{
    public enum TimeScaleEnum
    {
        Hours = 1,
        Minutes = 2
    }
}
