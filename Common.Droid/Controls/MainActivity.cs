/*
 * Hosts the Forms application and passes view intents carrying a URL into it as app links. The
 * toolbar layout is set before base.OnCreate, and Forms is initialized before the plugins and
 * LoadApplication. A launch URL is stored in App.AppLinkURL before the App is created.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Common.Droid.DependencyServices;
using FMApp;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace Common.Droid.Controls
{
    [Activity(Label = "Calbedex FM", MainLauncher = true, LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : ExtentedFormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            if (Intent.Action == Intent.ActionView)
                App.AppLinkURL = Intent.DataString;
            LoadApplication(new App());
        }

        /// <summary>
        /// With SingleTask, an instance that is already running receives later intents here. The
        /// login authenticator gets first claim, and only an unclaimed view intent is handled at
        /// once as an app link.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (!LoginAuthenticator_Android.HandleIntent(intent) && intent.Action == Intent.ActionView)
            {
                App.AppLinkURL = intent.DataString;
                ((App)Xamarin.Forms.Application.Current).AppLinkHandler();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            LoginAuthenticator_Android.OnResume();
        }
    }
}
