/*
 * Builds the login callback URL from an app scheme and later checks incoming URLs against it.
 */
using System;

namespace Common.DependencyServices
{
    public static class LoginAuthenticator
    {
        const string CallbackHost = "logincallback";

        static string scheme;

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
