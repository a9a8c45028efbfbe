// Stands in for the Calbedex FM server's data: the customers and everything their instances hold, loaded from seed.json.
// The records are the app's own contract types where one holds the whole record; the few relations the contract leaves
// out (a building's estate, a room's outline, a work order's log) are added by subclassing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using FM.Service;

namespace FMServer
{
	public class Store
	{
		public List<AppVersion> AppVersions { get; set; } = new List<AppVersion>();
		public List<Customer> Customers { get; set; } = new List<Customer>();

		public static Store Load(string path)
		{
			var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			options.Converters.Add(new JsonStringEnumConverter());
			options.Converters.Add(new SeedDateConverter());
			return JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options);
		}

		// The item with the master id, or the error a server gives for an unknown id.
		public static T Find<T>(IEnumerable<T> items, Func<T, int> id, int masterID, string what)
		{
			var item = items.FirstOrDefault(x => id(x) == masterID);
			if (item == null)
				throw new Fault("UnknownObject", "Unknown " + what + ": " + masterID);
			return item;
		}

		public Customer FindCustomer(string id)
		{
			id = (id ?? "").Split('/')[0];
			return Customers.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase));
		}

		// Seed dates are ISO dates or days from today ("+3", "-10", "+1.5").
		class SeedDateConverter : JsonConverter<DateTime>
		{
			public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				var text = reader.GetString();
				if (text.StartsWith("+") || text.StartsWith("-"))
					return DateTime.UtcNow.Date.AddHours(8).AddDays(double.Parse(text, CultureInfo.InvariantCulture));
				return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			}

			public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
			{
				writer.WriteStringValue(value);
			}
		}
	}

	public class AppVersion
	{
		public AppIdentifierEnum App { get; set; }
		public string Platform { get; set; } = "";
		public string Number { get; set; }
		public SupportLevelEnum Support { get; set; }
	}

	public class Customer
	{
		public string Id { get; set; }
		public string Alias { get; set; }
		public string Name { get; set; }
		public string Language { get; set; }
		public int RealmID { get; set; }
		public List<CalbedexFmModuleEnum> Modules { get; set; } = new List<CalbedexFmModuleEnum>();
		// The instance's external (SSO) login; none: its users log in on the ID service's own realm.
		public MobileCalbedexFmInstanceSettings ExternalLogin { get; set; }

		public List<User> Users { get; set; } = new List<User>();
		public List<Section> Sections { get; set; } = new List<Section>();
		public List<RPC_Company> Companies { get; set; } = new List<RPC_Company>();
		public List<RPC_Account> Accounts { get; set; } = new List<RPC_Account>();
		public List<RPC_Project> Projects { get; set; } = new List<RPC_Project>();
		public List<WorkOrderPriority> Priorities { get; set; } = new List<WorkOrderPriority>();
		public List<RPC_ServiceAgreement> ServiceAgreements { get; set; } = new List<RPC_ServiceAgreement>();
		public List<TimeAccountMobile> TimeAccounts { get; set; } = new List<TimeAccountMobile>();
		public List<MobileContactPerson> Contacts { get; set; } = new List<MobileContactPerson>();

		public List<MobileEstate> Estates { get; set; } = new List<MobileEstate>();
		public List<LotMobile> Lots { get; set; } = new List<LotMobile>();
		public List<Building> Buildings { get; set; } = new List<Building>();
		public List<FloorInfo> Floors { get; set; } = new List<FloorInfo>();
		public List<Drawing> Drawings { get; set; } = new List<Drawing>();
		public List<Room> Rooms { get; set; } = new List<Room>();

		public List<ClassificationMobile> Classifications { get; set; } = new List<ClassificationMobile>();
		public List<DisciplineMobile> Disciplines { get; set; } = new List<DisciplineMobile>();
		public List<ClassificationLayerFieldMapping> ClassificationMapping { get; set; } = new List<ClassificationLayerFieldMapping>();
		public List<Product> Products { get; set; } = new List<Product>();
		public List<AssetMobile> Assets { get; set; } = new List<AssetMobile>();
		public List<MeasurementMobile> Readings { get; set; } = new List<MeasurementMobile>();
		public List<ImageRegistrationMobile> ImageRegistrations { get; set; } = new List<ImageRegistrationMobile>();
		public List<LayerFieldMobile> LayerFields { get; set; } = new List<LayerFieldMobile>();
		public List<BimElement> BimElements { get; set; } = new List<BimElement>();

		public List<Folder> Folders { get; set; } = new List<Folder>();
		public List<WorkOrder> WorkOrders { get; set; } = new List<WorkOrder>();
		public List<TopicMobile> Topics { get; set; } = new List<TopicMobile>();
		public List<Ticket> Tickets { get; set; } = new List<Ticket>();

		public List<Document> Documents { get; set; } = new List<Document>();
		public List<Photo> Photos { get; set; } = new List<Photo>();
		public List<StoredFile> Files { get; set; } = new List<StoredFile>();
		public List<string> ClientErrors { get; set; } = new List<string>();

		// Master ids are unique within a customer's instance.
		public int NextId()
		{
			var ids = Users.Select(x => x.MasterID).Concat(Estates.Select(x => x.MasterID)).Concat(Lots.Select(x => x.MasterID))
				.Concat(Buildings.Select(x => x.MasterID)).Concat(Floors.Select(x => x.MasterID)).Concat(Drawings.Select(x => x.MasterID))
				.Concat(Rooms.Select(x => x.MasterID)).Concat(Assets.Select(x => x.MasterID)).Concat(ImageRegistrations.Select(x => x.MasterID))
				.Concat(WorkOrders.Select(x => x.MasterID)).Concat(Tickets.Select(x => x.MasterID)).Concat(Documents.Select(x => x.MasterID))
				.Concat(Photos.Select(x => x.MasterID)).Concat(Contacts.Select(x => x.MasterID)).Concat(Files.Select(x => x.MasterID));
			return Math.Max(1000, ids.DefaultIfEmpty().Max() + 1);
		}

		// The sign-in token names the user's e-mail: the e-mail is what follows the token's last ':' (a bare e-mail, the
		// sign-in stand-in's "id:{e-mail}" and the request's "IdAuth:{token}" all resolve).
		public User UserForToken(string token)
		{
			var email = (token ?? "").Substring((token ?? "").LastIndexOf(':') + 1).Trim();
			return Users.FirstOrDefault(u => email.Contains("@") && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))
				?? throw new Fault("UnknownUser", "Unknown user: Wrong password");
		}

		public Building Building(int id) => Store.Find(Buildings, x => x.MasterID, id, "building");
		public FloorInfo Floor(int id) => Store.Find(Floors, x => x.MasterID, id, "floor");
		public Drawing Drawing(int id) => Store.Find(Drawings, x => x.MasterID, id, "drawing");
		public Room Room(int id) => Store.Find(Rooms, x => x.MasterID, id, "room");
		public AssetMobile Asset(int id) => Store.Find(Assets, x => x.MasterID, id, "asset");
		public WorkOrder WorkOrder(int id) => Store.Find(WorkOrders, x => x.MasterID, id, "work order");
		public Ticket Ticket(int id) => Store.Find(Tickets, x => x.MasterID, id, "ticket");
		public ClassificationMobile Classification(int id) => Store.Find(Classifications, x => x.MasterID, id, "classification");
	}

	public class User : UserMobile
	{
		public int SectionID { get; set; }
		public int CompanyMasterID { get; set; }
		public string PhoneNumber { get; set; }
	}

	public class Building : BuildingInfo
	{
		public int EstateMasterID { get; set; }
		public int FavoritePhotoMasterID { get; set; }
	}

	public class Drawing
	{
		public int MasterID { get; set; }
		public int FloorMasterID { get; set; }
		public string Name { get; set; }
		public string Number { get; set; }
		public DrawingTypeEnum Type { get; set; } = DrawingTypeEnum.FloorPlan;
		public string Discipline { get; set; }
		// Drawing units per side; map positions (MapX, MapY) lie within them.
		public double Width { get; set; }
		public double Height { get; set; }
	}

	public class Product : ProductMobile
	{
		public int ClassificationMasterID { get; set; }
	}

	public class BimElement : BIMElement
	{
		public int BuildingMasterID { get; set; }
	}

	public class Room : RoomMobile
	{
		public double MapX { get; set; }
		public double MapY { get; set; }
		// The room's outline on its floor's drawing: x y x y …
		public List<double> Outline { get; set; } = new List<double>();
	}

	// A folder counts and lists the work orders or tickets its rule matches; one that names ticket statuses lists tickets.
	public class Folder : WorkOrderFolder
	{
		public List<WorkOrderStatusEnum> Statuses { get; set; } = new List<WorkOrderStatusEnum>();
		public List<HelpDeskStatusEnum> TicketStatuses { get; set; } = new List<HelpDeskStatusEnum>();
		// "Me": assigned to the user, "MySection": to the user's section, "MyCompany": ordered from the (external) user's company,
		// "Reported": registered by the user, "All".
		public string Scope { get; set; } = "All";
		public bool OverdueOnly { get; set; }
	}

	public class LogEntry
	{
		public DateTime Date { get; set; }
		public int UserMasterID { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public bool Internal { get; set; }
		public int Minutes { get; set; }
		public int TimeAccountMasterID { get; set; }
		public List<int> PhotoMasterIDs { get; set; } = new List<int>();
	}

	public class WorkOrder : WorkOrderMobile
	{
		public string Number { get; set; }
		public DateTime Created { get; set; }
		public List<LogEntry> Log { get; set; } = new List<LogEntry>();
	}

	public class Ticket : TicketMobile
	{
		public string Number { get; set; }
		public DateTime Created { get; set; }
		public List<LogEntry> Log { get; set; } = new List<LogEntry>();
	}

	public class Document
	{
		public int MasterID { get; set; }
		public int BuildingMasterID { get; set; }
		public string DocumentType { get; set; }
		public string Name { get; set; }
		public string Text { get; set; }
		public string UploadedBy { get; set; }
		public DateTime UploadedDate { get; set; }
		public int Version { get; set; } = 1;
	}

	public class Photo
	{
		public int MasterID { get; set; }
		public CalbedexFmObjectTypeEnum ObjectType { get; set; }
		public int ObjectMasterID { get; set; }
		public byte[] Data { get; set; }
	}

	// A file the server made or was sent: a backup, a PDF report.
	public class StoredFile
	{
		public int MasterID { get; set; }
		public string Kind { get; set; }
		public string Name { get; set; }
		public int UserMasterID { get; set; }
		public byte[] Data { get; set; }
	}

	public class Fault : Exception
	{
		public string Code { get; }

		public Fault(string code, string message) : base(message)
		{
			Code = code;
		}
	}
}
