/*
 * Declares platform permission checks and requests, a check that a service is enabled, and
 * shortcuts to settings screens.
 */
using System.Threading.Tasks;

namespace Common.DependencyServices
{
    public interface ICheckPermissionService
    {
        bool CheckIfServiceEnabled(Service service);

        Task<bool> CheckPermission(Permission permission);

        Task<bool> RequestPermission(Permission permission);

        void OpenPermissionSettings();

        void OpenLocationSettings();
    }
}
