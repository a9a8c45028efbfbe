using System;
using System.Collections.Generic;

using Common.Utilities;

using FM.Service;

using Newtonsoft.Json;

namespace FM.Common
{
	/// <summary>
	/// Class for handling url's created by iOS or Android to start or open this app
	/// Android URL example: <b>calbedex:openfile/http://some/file</b> will open a downloaded file
	/// iOS URL example: appLink = "$url/calbedex/openfile/http://some/file";
	/// </summary>
	public class AppLink
	{
		/// <summary>
		/// Each scheme prefixes URLs in the form "scheme:action/...".
		/// </summary>
		public const string DefaultDataScheme = "calbedex";
		public const string FreeBIMDataScheme = "daluxviewer";
		public const string DebugNotificationDataScheme_Android = "daluxfmdebugnotification";
		public const string AlphaNotificationDataScheme_Android = "daluxfmalphanotification";
		public const string BetaNotificationDataScheme_Android = "daluxfmbetanotification";
		public const string ReleaseNotificationDataScheme_Android = "daluxfmnotification";

		private const string OPEN_TICKET = "openticket";
		private const string OPEN_TASK = "opentask";

		public int? ItemID;
		public int? ProjectID;
		public string FileUrl;
		public string ExternalAuth;


		public AppLinkTypeEnum Type;
		public AppLinkOrigin Origin;

		public string NotificationUriString_Android => ToUrl(NotificationDataScheme_Android);
		/// <summary>
		/// This always returns the release scheme, so the debug, alpha and beta schemes are not
		/// used through it.
		/// </summary>
		public static string NotificationDataScheme_Android => ReleaseNotificationDataScheme_Android;

		/// <summary>
		/// Initializes a new instance of the <see cref="AppLink"/> class.
		/// </summary>
		/// <param name="fileUrl">the file to open. Must not be NULL</param>
		public AppLink(string fileUrl, AppLinkTypeEnum type, AppLinkOrigin origin)
		{
			this.Type = type;
			this.Origin = origin;
			// The file protocol is stripped before storing, so FileUrl never keeps it.
			this.FileUrl = Utilities.RemoveFileProtocol(fileUrl);
		}

		public AppLink(AppLinkTypeEnum type, AppLinkOrigin origin)
		{
			this.Type = type;
			this.Origin = origin;
		}

		/// <summary>
		/// Creates the app link.
		/// </summary>
		/// <returns>The app link.</returns>
		/// <param name="appLinkUrl">App link URL.</param>
		static AppLink CreateEmailAppLink(string appLinkUrl)
		{
			// Only "scheme:opentask/itemID/projectID" is recognised. For example,
			// "calbedex:opentask/12/34" gives OpenTask with ItemID 12 and ProjectID 34. Any other
			// input returns null, including "openticket".
			AppLink appLink = null;

			string[] actionAndValues = appLinkUrl.Split('/');
			if (actionAndValues.Length > 1)
			{
				string[] action = actionAndValues[0].Split(':');
				// The first segment must split into exactly two parts, the scheme and the action.
				if (action.Length == 2)
				{
					// Requiring more than two segments guarantees that both IDs are present. Any
					// segments after them are ignored. The action name is matched
					// case-insensitively.
					if (actionAndValues.Length > 2 && action[1].Equals(OPEN_TASK, StringComparison.OrdinalIgnoreCase))
					{
						string itemIDString = actionAndValues[1];
						string projectIDString = actionAndValues[2];

						int itemID;
						int projectID;
						if (int.TryParse(itemIDString, out itemID) && int.TryParse(projectIDString, out projectID))
						{
							appLink = new AppLink(AppLinkTypeEnum.OpenTask, AppLinkOrigin.AppLink)
							{
								ItemID = itemID,
								ProjectID = projectID
							};
						}
					}

					// The scheme comparison is case-sensitive. Only the notification scheme marks
					// the link as coming from a push notification.
					if (action[0] == NotificationDataScheme_Android)
					{
						if(appLink != null)
							appLink.Origin = AppLinkOrigin.PushNotification;
					}
				}
			}

			return appLink;
		}

		/// <summary>
		/// Create AppLink class from a string. The string is generally an URL
		/// </summary>
		/// <returns>The from.</returns>
		public static AppLink CreateFromURL(string appLinkUrl)
		{
			if (string.IsNullOrWhiteSpace(appLinkUrl))
			{
				return null;
			}

			// A file check runs before link parsing, so a file path is never read as an action.
			if (Utilities.IsFile(appLinkUrl))
			{
				return new AppLink(appLinkUrl, AppLinkTypeEnum.OpenFile, AppLinkOrigin.Share);
			}

			return CreateEmailAppLink(appLinkUrl);
		}

		public static AppLink CreateFromNotificationData(IDictionary<string, string> data)
		{
			// data must not be null. A missing "action" key leaves action null, and the result is
			// then null.
			data.TryGetValue("action", out string action);
			int projectId = 0;
			bool success = data.TryGetValue("project_id", out string projectIdString) && int.TryParse(projectIdString, out projectId);
			AppLink appLink = null;
			if (action == "open_task")
			{
				int taskId = 0;
				// The single & makes task_id parse even when project_id failed. Both IDs must
				// parse for a link to be built.
				success = (data.TryGetValue("task_id", out string taskIdString) && int.TryParse(taskIdString, out taskId)) & success;
				if (success)
				{
					appLink = new AppLink(AppLinkTypeEnum.OpenTask, AppLinkOrigin.PushNotification)
					{
						ItemID = taskId,
						ProjectID = projectId
					};
				}
			}

			// Every notification that does not become a link is reported together with its whole
			// dictionary.
			if (appLink == null)
			{
				string dataJson = JsonConvert.SerializeObject(data);
				CalbedexUtil.ReportError($"Failed to parse and convert notification data to AppLink. Data dictionary: {dataJson}");
			}

			return appLink;
		}

		/// <summary>
		/// A null or empty scheme falls back to DefaultDataScheme.
		/// </summary>
		public string ToUrl(string dataScheme = null)
		{
			if (String.IsNullOrEmpty(dataScheme))
			{
				dataScheme = AppLink.DefaultDataScheme;
			}

			switch (Type)
			{
				// No case for OPEN_FILE. That must be implemented in each platform
				case AppLinkTypeEnum.OpenTask:
					// ItemID and ProjectID must both be set, or .Value throws. The result has the
					// shape that CreateEmailAppLink parses.
					return $"{dataScheme}:{OPEN_TASK}/{ItemID.Value}/{ProjectID.Value}" ;
				default:
					throw new NotImplementedException("ToUrl() needs to implement " +
										 Enum.GetName(typeof(AppLinkTypeEnum), Type) + ".");
			}
		}
	}
}
