/*
 * Forwards permission checks, permission requests and opening the permission settings screen to
 * the platform ICheckPermissionService.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.DependencyServices
{
    public static class PermissionUtil
    {
        /// <summary>
        /// The service is looked up on every call instead of being stored, so each helper reaches
        /// whatever implementation is registered at that moment.
        /// </summary>
        static ICheckPermissionService Service => DependencyService.Get<ICheckPermissionService>();

        public static Task<bool> CheckPermission(Permission permission)
        {
            return Service.CheckPermission(permission);
        }

        public static Task<bool> RequestPermission(Permission permission)
        {
            return Service.RequestPermission(permission);
        }

        public static void OpenPermissionSettings()
        {
            Service.OpenPermissionSettings();
        }
    }
}
