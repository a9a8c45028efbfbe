/*
 * Resolves each platform service from DependencyService, doing a fresh lookup on every property
 * read instead of holding a reference.
 */
using Xamarin.Forms;

namespace Common.DependencyServices
{
    public static class DependencyServiceFactory
    {
        public static IAppUtils AppUtils => DependencyService.Get<IAppUtils>();

        public static IFileSystem FileSystem => DependencyService.Get<IFileSystem>();

        public static IAppSettings AppSettings => DependencyService.Get<IAppSettings>();

        public static IPhotoUtil PhotoUtil => DependencyService.Get<IPhotoUtil>();
    }
}
