// Stands in for Xamarin.Forms.Platform.Android: Forms.Init and the Android platform services (main thread on the Android main Looper).
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		static Context s_context;

		public static bool IsInitialized { get; private set; }

		[Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static Context Context => s_context;

		/// <summary>Main-thread work goes to the Android main Looper, Application.Properties are kept in the app's files folder,
		/// and the renderers, cells, effects and dependency services the loaded assemblies export are registered.</summary>
		public static void Init(Context activity, Bundle bundle)
		{
			s_context = activity;
			ResourceManager.Init();
			DefaultPlatformServices.StorePath = activity.FilesDir.Path;
			Device.PlatformServices = new AndroidPlatformServices(activity);
			var metrics = activity.Resources.DisplayMetrics;
			Device.SetIdiom(Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
			if (!IsInitialized)
				Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute) });
			IsInitialized = true;
		}

		sealed class AndroidPlatformServices : DefaultPlatformServices
		{
			readonly Context _context;
			readonly Handler _handler = new Handler(Looper.MainLooper);

			public AndroidPlatformServices(Context context) => _context = context;

			public override bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

			public override string RuntimePlatform => Device.Android;

			public override void BeginInvokeOnMainThread(Action action) => _handler.Post(action);

			public override void OpenUriAction(Uri uri)
			{
				var intent = new Intent(Intent.ActionView);
				intent.SetData(global::Android.Net.Uri.Parse(uri.AbsoluteUri));
				intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
				_context.StartActivity(intent);
			}
		}
	}
}
