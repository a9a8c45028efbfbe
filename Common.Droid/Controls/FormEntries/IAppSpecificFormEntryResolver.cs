/*
 * Declares a single lookup that turns a Common form entry into a native Android view.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Common.Droid.Utilities;
using FFImageLoading;
using FFImageLoading.Views;
using Java.IO;
using Xamarin.Forms;
using XF = Xamarin.Forms.View;

namespace Common.Droid.Controls.FormEntries
{
    public interface IAppSpecificFormEntryResolver
    {
        global::Android.Views.View GetView(Common.Controls.Form.FormEntry entry);
    }
}
