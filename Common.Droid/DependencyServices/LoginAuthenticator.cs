/*
 * Runs a browser-based login in a Custom Tab, or in the default browser if launching the tab
 * throws, and completes a static TaskCompletionSource when the app comes back. The activity must
 * pass the callback intent to HandleIntent, which validates the redirect URL and sets the result.
 * It must then call OnResume, which cancels the login if no callback has completed it. If OnResume
 * runs before the callback intent is handled, the login ends up cancelled.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Browser.CustomTabs;
using AndroidX.Core.App;
using Common.DependencyServices;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Uri = Android.Net.Uri;

[assembly: Dependency(typeof(Common.Droid.DependencyServices.LoginAuthenticator_Android))]
namespace Common.Droid.DependencyServices
{
    public class LoginAuthenticator_Android : ILoginAuthenticator
    {
        /// <summary>
        /// Static, so only one login is pending at a time and the static handlers can reach it.
        /// </summary>
        static TaskCompletionSource<LoginAuthenticatorResult> tcsResponse;

        public Task<LoginAuthenticatorResult> AuthenticateAsync(string url)
        {
            // Starting a new login cancels any login that is still pending.
            if (tcsResponse?.Task != null && !tcsResponse.Task.IsCompleted)
                tcsResponse.TrySetCanceled();
            tcsResponse = new TaskCompletionSource<LoginAuthenticatorResult>();
            try
            {
                var webAuth = new CustomTabsIntent.Builder()
                                            .SetShowTitle(true)
                                            .Build();

                webAuth.Intent.AddFlags(ActivityFlags.ClearTop);
                webAuth.LaunchUrl(CrossCurrentActivity.Current.Activity, Uri.Parse(url));
            }
            catch
            {
                Device.OpenUri(new System.Uri(url));
            }
            return tcsResponse?.Task;
        }

        public static bool HandleIntent(Intent intent)
        {
            // With no pending login, including no source at all, the intent is ignored.
            if (tcsResponse?.Task?.IsCompleted ?? true)
                return false;

            if (intent == null)
            {
                // A null intent, as OnResume passes, cancels the pending login.
                tcsResponse.TrySetCanceled();
                return false;
            }

            try
            {
                // A null Data makes this line throw, and the catch turns that into a faulted task.
                var redirectCallbackUrl = new System.Uri(intent.Data.ToString());

                if (!LoginAuthenticator.IsValidCallbackUrl(redirectCallbackUrl))
                {
                    tcsResponse.TrySetException(new InvalidOperationException("Invalid callback uri"));
                    return false;
                }

                tcsResponse?.TrySetResult(new LoginAuthenticatorResult(redirectCallbackUrl));
                return true;
            }
            catch (Exception ex)
            {
                tcsResponse.TrySetException(ex);
                return false;
            }
        }

        public static bool OnResume() => HandleIntent(null);
    }
}
