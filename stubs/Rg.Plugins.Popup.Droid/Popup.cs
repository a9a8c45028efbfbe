// Stands in for Rg.Plugins.Popup.Popup on Android: Init has no views to attach to here, it puts the popup stack on the device's
// screen; the back button closes the topmost popup unless the popup keeps it, and otherwise goes on to the activity's own handling.
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context, Bundle bundle)
        {
            Screen.Overlays = () => PopupNavigation.Instance.PopupStack;
        }

        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popupStack = PopupNavigation.Instance.PopupStack;
            if (popupStack.Count > 0)
            {
                var lastPage = popupStack.Last();
                if (!lastPage.SendBackButtonPressed())
                    Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.RemovePageAsync(lastPage));
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
