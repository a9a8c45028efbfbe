using System;

namespace FM.Service
{
	// The setting FM_SERVER (e.g. http://127.0.0.1:5080) points the fixed hosts the app names at another server:
	// scheme, host and port come from the setting, the path stays.
	public static class ServerSetting
	{
		/// <summary>
		/// Without FM_SERVER the url is returned unchanged. Otherwise url must be absolute, since
		/// new Uri throws on a relative one; the trailing slash is trimmed so the path does not
		/// start with "//".
		/// </summary>
		public static string Apply(string url)
		{
			var server = Environment.GetEnvironmentVariable("FM_SERVER");
			return string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
		}
	}
}
