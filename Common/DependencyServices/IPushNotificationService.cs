/*
 * Starts push registration for a hub with tags, and stops it again.
 */
using System.Threading.Tasks;

namespace Common.DependencyServices
{
    public interface IPushNotificationService
    {
        Task Start(string hubName, string connectionString, params string[] tags);

        Task Stop(string hubName, string connectionString);
    }
}
