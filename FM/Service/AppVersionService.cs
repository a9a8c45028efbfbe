/*
 * Client for the app version service, at a fixed address run through ServerSetting.Apply each time
 * ServiceUrl is read.
 */
namespace FM.Service
{
	public class AppVersionService : AppVersionServiceClient
	{
		#region Instance Service URL
		public static string ServiceUrl { get { return ServerSetting.Apply("https://accounts.example/AppVersionService.aspx"); } }
		#endregion Instance Service URL

		public AppVersionService()
			: base(ServiceUrl)
		{
		}
	}
}
