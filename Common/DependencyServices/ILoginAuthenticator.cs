using System.Threading.Tasks;

namespace Common.DependencyServices
{
    /// <summary>
    /// Opens a sign-in page in the browser and waits for its redirect to the app's callback URL.
    /// </summary>
    public interface ILoginAuthenticator
    {
        Task<LoginAuthenticatorResult> AuthenticateAsync(string url);
    }
}
