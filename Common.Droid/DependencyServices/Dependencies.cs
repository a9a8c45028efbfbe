using Xamarin.Forms;

[assembly: Dependency(typeof(Common.Droid.DependencyServices.CheckPermissionService_Android))]
[assembly: Dependency(typeof(Common.Droid.DependencyServices.Document_Android))]
[assembly: Dependency(typeof(Common.Droid.DependencyServices.PushNotificationService_Android))]
[assembly: Dependency(typeof(Common.Droid.DependencyServices.PhotoUtil_Android))]
[assembly: Dependency(typeof(Common.Droid.ARCore.ARCoreDependencyService))]
