/*
 * Runs a login at a URL asynchronously and returns the callback result.
 */
using System.Threading.Tasks;

namespace Common.DependencyServices
{
    public interface ILoginAuthenticator
    {
        Task<LoginAuthenticatorResult> AuthenticateAsync(string url);
    }
}
