using Xamarin.Forms;

namespace Common.DependencyServices
{
    /// <summary>
    /// The platform's services, as registered with Xamarin.Forms' DependencyService.
    /// </summary>
    public static class DependencyServiceFactory
    {
        public static IAppUtils AppUtils => DependencyService.Get<IAppUtils>();

        public static IFileSystem FileSystem => DependencyService.Get<IFileSystem>();

        public static IAppSettings AppSettings => DependencyService.Get<IAppSettings>();

        public static IPhotoUtil PhotoUtil => DependencyService.Get<IPhotoUtil>();
    }
}
