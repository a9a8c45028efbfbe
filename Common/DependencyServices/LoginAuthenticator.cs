using System;

namespace Common.DependencyServices
{
    /// <summary>
    /// The callback URL the browser sign-in redirects to, which brings the user back into the app.
    /// </summary>
    public static class LoginAuthenticator
    {
        const string CallbackHost = "logincallback";

        static string scheme;

        /// <summary>The callback URL of the app's URL scheme.</summary>
        public static string GetCallbackUrl(string appScheme)
        {
            scheme = appScheme;
            return appScheme + "://" + CallbackHost;
        }

        public static bool IsValidCallbackUrl(Uri url)
        {
            return url != null && scheme != null && url.Scheme == scheme && url.Host == CallbackHost;
        }
    }
}
