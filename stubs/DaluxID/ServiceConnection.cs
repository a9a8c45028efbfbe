// Stands in for CalbedexID.ClientLib.Portable.ServiceConnection and the ID user service it hands out. An SSO token is what
// the external sign-in page answers with; here it names the user's e-mail, and BeginGetAuthFromSSOToken hands back the
// same sign-in token as Login.GetAuth does for that e-mail ("id:<e-mail>"), without calling any service.
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using CalbedexID.ClientLib.UserService;
using DaluxID.ClientLib.Portable;

namespace CalbedexID.ClientLib.Portable
{
	public static class ServiceConnection
	{
		public static UserServiceClient GetService() => new UserServiceClient();
	}
}

namespace CalbedexID.ClientLib.UserService
{
	public class UserServiceClient
	{
		public void BeginGetAuthFromSSOToken(string token, int realmID, Action<Exception, XElement> error, Action<AuthResponse> callback)
		{
			Task.Run(() => callback(new AuthResponse { Auth = Login.TokenFor(token) }));
		}
	}

	public class AuthResponse
	{
		public string Auth { get; set; }
	}
}
