/*
 * Carries the URL the login flow returned to, set once in the constructor.
 */
using System;

namespace Common.DependencyServices
{
    public class LoginAuthenticatorResult
    {
        public LoginAuthenticatorResult(Uri callbackUrl)
        {
            CallbackUrl = callbackUrl;
        }

        public Uri CallbackUrl { get; }
    }
}
