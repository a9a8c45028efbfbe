/*
 * Keeps app-wide settings in static properties and persists them through the base class's Save and
 * Load, called on one private instance that is built with the Settings type.
 * UpdateFromCustomerData copies the server's customer data into these properties, stores and loads
 * the language text, replaces the logo file and sets the camera-fix flag. It then saves and raises
 * CustomerDataUpdated. SaveSettings and LoadSettings both follow Save or Load with a help-desk
 * info update. UserGeoPosition is a typed view over SavedGeoPositionString.
 */
namespace FM.Database
{
	using System;
	using System.Linq;
	using global::Common.DependencyServices;
	using global::Common.Models;
	using global::Common.Utilities;
	using FM.Common.Helpers;
	using Xamarin.Forms;

	/// <summary>
	/// Local Settings that are saved locally
	/// </summary>
	public class Settings : global::Common.Models.SettingsBase
	{
		/// <summary>
		/// The only instance, so every static save or load path, including the UserGeoPosition
		/// setter, goes through it.
		/// </summary>
		private static readonly Settings Instance = new Settings();

		public Settings()
			: base(typeof(Settings)) // must pass the type of the static settings class
		{
		}

		public static string CustomerName { get; set; } = null;
		public static string CustomerID { get; set; } = null;
		public static string CustomerAlias { get; set; } = null;
		public static string HelpDeskID { get; set; } = null;

		public static string ServiceCenterName { get; set; } = null;

		public static string CustomerEmail { get; set; } = null;

		public static string UserEmail { get; set; } = null;

		public static string UserName { get; set; } = null;

		public static string UserPhoneNo { get; set; } = null;

		/// <summary>
		/// A plain field, not a property, holding the file name that UpdateFromCustomerData joins
		/// to the file system root folder to get the logo path.
		/// </summary>
		public static string CompanyLogo = "Logo.png";

		public static string CustomerAddress { get; set; } = null;

		public static string CustomerPhoneNo { get; set; } = null;
		public static string EmergencyPhoneNo { get; set; } = null;

		public static string CustomerReceiptText { get; set; } = null;

		public static string CustomerLogoImage { get; set; } = null;

		public static string ClientBaseUrl { get; set; } = null;

		/// <summary>
		/// Used to store the last position of the user in format; Latitude;Longitude;Accuracy;Timestamp
		/// </summary>
		public static string SavedGeoPositionString { get; set; } = null;

		/// <summary>
		/// Each read parses a new GeoPosition from the stored string. A write stores the
		/// semicolon-separated form, or an empty string for null, and saves at once without the
		/// FMUtilities update that SaveSettings adds.
		/// </summary>
		public static GeoPosition UserGeoPosition { get => new GeoPosition(SavedGeoPositionString); set { SavedGeoPositionString = value?.ToSemiColonSepString() ?? ""; Instance.Save(); } }

		public static bool IsQREnabled { get; set; } = false;

		public static bool HasContactInfo { get; set; } = false;


		public static bool HasRightsToComplain { get; set; } = false;

		public static bool IncludeExtendedInfo { get; set; } = false;

		public static int RegionMasterId { get; set; } = 0;
		public static String LanguageCode { get; set; } = null;

		/// <summary>
		/// UpdateFromCustomerData never sets ClientBaseUrl, so that method alone does not make this
		/// true.
		/// </summary>
		public static bool HasAccountInfoBeenLoaded { get => ClientBaseUrl != null; }

		public static bool IsLoggedIn { get => !string.IsNullOrEmpty(UserEmail); }

		public static bool IsHelpDesk { get; set; } = false;
		public static string HelpdeskUserGUID { get; set; } = null;
		public static bool ShowQRButtonHelpDesk { get; set; } = false;
		public static bool ShowFloorPlans { get; set; } = false;
		public static bool RequiresCameraFix { get; set; } = false;
		public static bool UpgradedService { get; set; } = false;

		public static event EventHandler CustomerDataUpdated;

		/// <summary>
		/// Because this is async void, callers cannot await it; CustomerDataUpdated is the signal
		/// that the update, including any logo download, has finished. Null text fields become
		/// empty strings, but LanguageCode is copied as it is.
		/// </summary>
		public static async void UpdateFromCustomerData(FM.Service.CustomerData data)
		{
			ServiceCenterName = data.ServiceCenterName ?? "";
			CustomerAddress = data.ServiceCenterAddress ?? "";
			CustomerPhoneNo = data.ServiceCenterTelephoneNumber ?? "";
			CustomerReceiptText = data.ReceiptText ?? "";
			CustomerEmail = data.ServiceCenterEmail ?? "";
			EmergencyPhoneNo = data.EmergencyServiceTelephoneNumber ?? "";

			HasRightsToComplain = data.IncludeComplaint;
			IncludeExtendedInfo = data.IncludeExtendedInfo;
			IsQREnabled = data.IsQrEnabled;
			HasContactInfo = data.HasContactInfo;

			RegionMasterId = data.RegionMasterId;
			LanguageCode = data.LanguageCode;
			// The language text is saved to a file first and then loaded from the same string, so
			// the saved copy and the active language match.
			Language.SaveLanguageFile(LanguageCode, data.Language);
			Language.LoadFromString(LanguageCode, data.Language);
			ShowQRButtonHelpDesk = data.ShowQRButtonHelpDesk;
			ShowFloorPlans = data.ShowFloorPlans;

			var fs = DependencyServiceFactory.FileSystem;

			// The old logo is deleted before any new one is written, so an update with neither
			// Logo bytes nor a usable LogoUrl leaves no logo file. Embedded bytes win over the
			// URL.
			var logoPath = System.IO.Path.Combine(fs.RootFolderPath, Settings.CompanyLogo);
			fs.DeleteFile(logoPath);


			if (data.Logo != null)
			{
				fs.WriteAllBytes(logoPath, data.Logo);
			}
			else if (data.LogoUrl != null)
			{
				// Any download error is swallowed, which leaves no logo file, and the rest of the
				// update still runs.
				try
				{
					var logo = await global::Common.Caching.DataCache.Instance.DownloadAndAddAsync(data.LogoUrl);
					if (logo != null)
					{
						var bytes = logo.GetBytes();
						fs.WriteAllBytes(logoPath, bytes);
					}
				}
				catch { }
			}

			// When the list is null, RequiresCameraFix keeps its previous value; otherwise it is
			// true only if this device's model is in the list.
			if (data.ModelsRequiringCameraFix != null)
			{
				var model = DependencyService.Get<IAppUtils>().GetDeviceModel();
				RequiresCameraFix = data.ModelsRequiringCameraFix.Contains(model);
			}

			SaveSettings();
			// The event fires after saving, with the shared instance as sender and null arguments.
			CustomerDataUpdated?.Invoke(Instance, null);
		}

		public static void SaveSettings()
		{
			Instance?.Save();
			FMUtilities.UpdateInfo(FMUtilities.AppType.HelpDesk);
		}

		public static void LoadSettings()
		{
			Instance?.Load();
			FMUtilities.UpdateInfo(FMUtilities.AppType.HelpDesk);
		}
	}
}
