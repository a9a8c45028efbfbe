/*
 * Holds static connection settings for the mobile service and builds clients from them. Each read
 * of S, Bim or RequestInfo creates a new object from the current UserData credentials and
 * endpoint, so changes to either take effect on the next read. IsHelpDesk switches the reported
 * client name and the source of the customer ID.
 */
using System;
using System.Linq;
using Common.Models;
using Xamarin.Forms;
using Common.Utilities;

namespace FM.Service
{
	public class WS
	{
		public static bool IsHelpDesk = false;

		/// <summary>
		/// The value is stored as set, and HTTPSify is applied on every read through EndPoint
		/// rather than on write.
		/// </summary>
		private static string _endPoint = ServerSetting.Apply("https://fm.example/fm/service/Mobile/MobileService.aspx");

		public static string EndPoint
		{
			get
			{
				return global::Common.Utilities.Utilities.HTTPSify(_endPoint);
			}

			set
			{
				_endPoint = value;
			}
		}
		public static string _idEndpoint;

		public static string IDEndpoint
		{
			get
			{
				return global::Common.Utilities.Utilities.HTTPSify(_idEndpoint);

			}

			set
			{
				_idEndpoint = value;

			}
		}

		public static RequestInfo RequestInfo
		{
			get
			{
				return CreateRequestInfo(UserData.Auth);
			}
		}

		public static Action LoginCompletedHandler;


		public static RequestInfo CreateRequestInfo(string auth)
		{
			return new RequestInfo()
			{
				Authentication = "IdAuth:" + auth,
				ClientSoftwareVersion = VersionCheckBase.VersionNumber,
				ClientSoftwareName = IsHelpDesk ? "HelpDesk app" : "CalbedexFM app",
				CustomerId = CustomerID,
				MobilePlatform = VersionCheckBase.VersionPrefix,
				Url = "",
				Module = CalbedexFmModuleEnum.Unknown
			};
		}

		public static FMService GetCustomService(string auth)
		{
			return new FMService(CreateRequestInfo(auth), EndPoint);
		}


		public static FMService S
		{
			get
			{
				return new FMService(RequestInfo, EndPoint);
			}
		}

		public static int SiteRightsID
		{
			get { return UserData.SiteRightsID; }
		}

		public static BIMProxy.ProxyClient Bim
		{
			get
			{
				return new BIMProxy.ProxyClient(UserData.Auth, SiteRightsID, BimEndpoint);
			}
		}


		private static string BimEndpoint
		{
			get
			{
				// Keeps everything before the first "Mobile" in the endpoint, so an endpoint
				// ".../service/Mobile/MobileService.aspx" becomes ".../service/bim/BIMProxy.aspx".
				return EndPoint.Split(new string[] { "Mobile" }, StringSplitOptions.RemoveEmptyEntries)[0] + "bim/BIMProxy.aspx";
			}
		}

		public static string CustomerID
		{
			get
			{
				var org = "";
				var customerId = IsHelpDesk ? Database.Settings.CustomerID : UserData.CustomerID;
				// Only the first two slash-separated parts are kept: "a/b/c" gives "a/b", and "a/"
				// gives "a" because an empty organisation is dropped.
				if (customerId.Contains('/'))
				{
					var split = customerId.Split('/');
					customerId = split[0];
					org = split[1];
				}

				if (!string.IsNullOrEmpty(org))
				{
					return customerId + "/" + org;
				}
				else
				{
					return customerId;
				}
			}
		}
	}
}
