// Stands in for the Calbedex FM MobileService (the app's FMService/MobileServiceClient): one customer's instance, the
// user named by the request's "IdAuth:{token}", and the commands of COMMANDS.md grouped per area in MobileService.*.cs.
// This part: the session (sign-in token, user rights) and the helpers the areas share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FM.Service;

namespace FMServer
{
	public partial class MobileService
	{
		readonly Customer c;
		readonly RequestInfo requestInfo;
		readonly string baseUrl;
		User me;

		public MobileService(Customer customer, RequestInfo requestInfo, string baseUrl)
		{
			c = customer;
			this.requestInfo = requestInfo;
			this.baseUrl = baseUrl;
		}

		string ServiceUrl => baseUrl + "/c/" + c.Id;

		// Every command but the error log and the login settings needs a user of this customer: the one RequestInfo.Authentication "IdAuth:{token}" names.
		internal void Authenticate(string command)
		{
			if (command != nameof(LogClientError) && command != nameof(GetCalbedexFmInstanceSettings))
				me = c.UserForToken(requestInfo?.Authentication);
		}

		#region Users and login
		public UserMobile LoginWithIdAuth(string auth)
		{
			return c.UserForToken(auth);
		}

		// Asked before anyone logs in. The ID service's own realm is 1; an instance with an external login has its own.
		public MobileCalbedexFmInstanceSettings GetCalbedexFmInstanceSettings()
		{
			var external = c.ExternalLogin;
			return new MobileCalbedexFmInstanceSettings
			{
				CalbedexIDUrl = baseUrl + "/id",
				RealmID = external == null ? 1 : c.RealmID,
				ExternalLoginUrl = external?.ExternalLoginUrl ?? "",
				ExternalLoginButtonText = external?.ExternalLoginButtonText ?? "",
				ExternalLoginGreeting = external?.ExternalLoginGreeting ?? "",
				ExternalLoginHelperText = external?.ExternalLoginHelperText ?? "",
				ExternalLoginHelperLink = external?.ExternalLoginHelperLink ?? "",
				Language = ""
			};
		}

		public UserMobile CheckUserRights()
		{
			return me;
		}

		public bool LogClientError(string error)
		{
			c.ClientErrors.Add(DateTime.UtcNow.ToString("u") + " " + error);
			return true;
		}
		#endregion

		#region Shared helpers
		User UserById(int id) => c.Users.FirstOrDefault(u => u.MasterID == id);

		string UserName(int id) => UserById(id)?.Name ?? "";

		string SectionName(int id) => c.Sections.FirstOrDefault(s => s.MasterID == id)?.Name ?? "";

		string CompanyName(int id) => c.Companies.FirstOrDefault(x => x.MasterID == id)?.Name ?? "";

		Building BuildingOrNull(int id) => c.Buildings.FirstOrDefault(b => b.MasterID == id);

		Room RoomOrNull(int id) => c.Rooms.FirstOrDefault(r => r.MasterID == id);

		AssetMobile AssetOrNull(int id) => c.Assets.FirstOrDefault(a => a.MasterID == id);

		FloorInfo FloorOrNull(int id) => c.Floors.FirstOrDefault(f => f.MasterID == id);

		string EstateName(int id) => c.Estates.FirstOrDefault(e => e.MasterID == id)?.Name ?? "";

		static string RoomName(RoomMobile r) => (r.RoomNumber + " " + r.RoomName).Trim();

		// "Building, Floor, Room" as far as the object is placed.
		string Placement(int buildingID, int roomID, int assetID = 0)
		{
			var parts = new List<string>();
			var room = RoomOrNull(roomID);
			parts.Add(BuildingOrNull(buildingID)?.Name);
			if (room != null)
				parts.Add(FloorOrNull(room.FloorMasterId)?.Name);
			parts.Add(room == null ? null : RoomName(room));
			parts.Add(AssetOrNull(assetID)?.Name);
			return string.Join(", ", parts.Where(p => !string.IsNullOrEmpty(p)));
		}

		static double Distance(double lat1, double lon1, double lat2, double lon2)
		{
			const double R = 6371000;
			double Rad(double d) => d * Math.PI / 180;
			var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
			return 2 * R * Math.Asin(Math.Sqrt(a));
		}

		static string Date(DateTime date) => date.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

		static ViewReportLine Line(string key, string value, ReportLineTypeEnum type = ReportLineTypeEnum.Normal, int link = 0)
		{
			return new ViewReportLine
			{
				Key = key,
				Value = value ?? "",
				LineType = type,
				// An e-mail line links to the contact it names.
				IsLink = link > 0 || type == ReportLineTypeEnum.Email,
				MasterIds = link > 0 ? new List<int> { link } : new List<int>(),
				LinkValue = type == ReportLineTypeEnum.Email ? value : ""
			};
		}

		static ViewReport Report(string title, string number, List<ViewHeaderPart> headers, List<ViewBodyPart> bodies)
		{
			return new ViewReport { TitleField = title, IdentificationField = number, CombinedTitle = (number + " " + title).Trim(), Headers = headers, BodyParts = bodies };
		}

		static ViewHeaderPart Header(string title, params ViewReportLine[] lines)
		{
			return new ViewHeaderPart { Title = title, ReportLines = lines.Where(l => l != null).ToList(), ReportColumnA = new List<ViewReportLine>(), ReportColumnB = new List<ViewReportLine>() };
		}

		// The layer fields filled in on an object, as report lines.
		IEnumerable<LayerDataPair> LayerPairs(List<LayerFieldInstanceMobile> data)
		{
			foreach (var value in data ?? new List<LayerFieldInstanceMobile>())
			{
				var field = AllLayerFields().FirstOrDefault(f => f.MasterID == value.LayerFieldMasterID);
				if (field == null)
					continue;
				string text;
				if (value.SelectedValueMasterID is int selected)
					text = AllLayerFieldValues(field).FirstOrDefault(v => v.MasterID == selected)?.Value;
				else if (value.DateValue is DateTime date)
					text = Date(date);
				else if (field.LayerFieldType == LayerFieldTypeEnum.TYPE_BOOLEAN)
					text = value.BoolValue ? "Yes" : "No";
				else
					text = value.TextValue;
				yield return new LayerDataPair { Name = field.Name, Value = text ?? "" };
			}
		}

		IEnumerable<LayerFieldMobile> AllLayerFields()
		{
			IEnumerable<LayerFieldMobile> All(IEnumerable<LayerFieldMobile> fields) => fields.SelectMany(f => new[] { f }.Concat(All(f.Children ?? new List<LayerFieldMobile>())));
			return All(c.LayerFields);
		}

		static IEnumerable<LayerFieldValueMobile> AllLayerFieldValues(LayerFieldMobile field)
		{
			IEnumerable<LayerFieldValueMobile> All(IEnumerable<LayerFieldValueMobile> values) => values.SelectMany(v => new[] { v }.Concat(All(v.Children ?? new List<LayerFieldValueMobile>())));
			return All(field.LayerFieldValues ?? new List<LayerFieldValueMobile>());
		}

		string FileUrl(string kind, int id, string name) => ServiceUrl + "/files/" + kind + "/" + id + "/" + Uri.EscapeDataString(name);

		string PhotoName(int id) => id + (c.Photos.FirstOrDefault(p => p.MasterID == id)?.Data is byte[] data && data.Length > 0 && data[0] == 0x89 ? ".png" : ".jpg");

		string PhotoUrl(int id) => FileUrl("photo", id, PhotoName(id));
		#endregion
	}
}
