// Stands in for DaluxID.ClientLib.Portable.Login, the ID service's sign-in calls. No ID service is called: for any e-mail
// and password the stand-in hands back the sign-in token "id:<e-mail>". The app sends that token to the FM server
// (LoginWithIdAuth, and as "IdAuth:<token>" in every request); the FM server replacement reads the e-mail back as the text
// after the last ':' and decides whether that user exists. A password reset is accepted for any e-mail; no server is asked.
using System;
using System.Threading.Tasks;

namespace DaluxID.ClientLib.Portable
{
	public static class Login
	{
		internal static string TokenFor(string email) => "id:" + email;

		public static void GetAuth(string email, string password, Action<Exception> error, Action<string> callback)
		{
			Task.Run(() => callback(TokenFor(email)));
		}

		public static void RequestResetPassword(string email, Action<Exception> error, Action callback)
		{
			Task.Run(callback);
		}
	}
}
