// Stands in for the Calbedex FM BIM proxy (BIMProxy.ProxyClient) and the MobileService's BIM element check: a building's
// BIM id is its BIM_BuildingBaseID, its levels are its floors, its rooms the rooms' outlines triangulated with RalsaRo's mesher.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BIMProxy;
using FM.Service;
using RalsaRo.Geometry2D;

namespace FMServer
{
	public class BimProxy
	{
		readonly Customer c;

		public BimProxy(Customer customer)
		{
			c = customer;
		}

		// Every command starts with the user's sign-in token.
		internal void Authenticate(string token)
		{
			c.UserForToken(token);
		}

		Building Building(int baseID)
		{
			return c.Buildings.FirstOrDefault(b => b.BIM_BuildingBaseID == baseID && baseID > 0) ?? throw new Fault("UnknownObject", "Unknown BIM building: " + baseID);
		}

		// The building's model, when asked for: its drawings are cut from it, a fragment each.
		public ViewBuilding BuildingGetByBaseID(int baseID, bool includeModels)
		{
			var building = Building(baseID);
			var floors = c.Floors.Where(f => f.BuildingMasterId == building.MasterID).Select(f => f.MasterID).ToList();
			var model = new ViewBuildingModel { Fragments = c.Drawings.Where(d => floors.Contains(d.FloorMasterID)).Select(d => new ViewFragment { ID = d.MasterID }).ToList() };
			return new ViewBuilding { ID = building.BIM_BuildingBaseID, Models = includeModels ? new List<ViewBuildingModel> { model } : new List<ViewBuildingModel>() };
		}

		// A level's id is its floor's master id, its external id "L{floor number}".
		public List<ViewLevel> LevelGetForBuilding(int buildingID, bool includeHidden)
		{
			var building = Building(buildingID);
			return c.Floors.Where(f => f.BuildingMasterId == building.MasterID).OrderBy(f => f.FloorNumber)
				.Select(f => new ViewLevel { ID = f.MasterID, ExternalID = "L" + f.FloorNumber, Elevation = f.BIMLevelHeight }).ToList();
		}

		// The model's elements, for the element index a model download keeps.
		public List<BIMElement> ElementGetForBuilding(int buildingID)
		{
			var building = Building(buildingID);
			return c.BimElements.Where(e => e.BuildingMasterID == building.MasterID).Cast<BIMElement>().ToList();
		}

		// A view filter a category of the model's elements (their base info "Category"), numbered in name order from 1.
		public List<ViewElementFilter> ElementFilterGetForBuilding(int buildingID)
		{
			var building = Building(buildingID);
			return c.BimElements.Where(e => e.BuildingMasterID == building.MasterID).SelectMany(e => e.BaseInfo.Where(i => i.Name == "Category")).Select(i => i.Value)
				.Distinct().OrderBy(n => n).Select((n, i) => new ViewElementFilter { ID = i + 1, Name = n }).ToList();
		}

		// "" filters nothing.
		public ResponseRoom RoomGetForBuilding(int buildingID, string levelExternalID, string roomNumber)
		{
			var building = Building(buildingID);
			var floors = c.Floors.Where(f => f.BuildingMasterId == building.MasterID && (string.IsNullOrEmpty(levelExternalID) || "L" + f.FloorNumber == levelExternalID)).Select(f => f.MasterID).ToList();
			return Rooms(c.Rooms.Where(r => floors.Contains(r.FloorMasterId) && (string.IsNullOrEmpty(roomNumber) || r.RoomNumber == roomNumber)));
		}

		public ResponseRoom RoomGetForLevel(int levelID)
		{
			var floor = c.Floor(levelID);
			return Rooms(c.Rooms.Where(r => r.FloorMasterId == floor.MasterID));
		}

		// Room coordinates are the drawings' metres, which are the site's (x, z; y is up).
		static ResponseRoom Rooms(IEnumerable<Room> rooms)
		{
			return new ResponseRoom
			{
				Rooms = rooms.Select(r => new ViewRoom { Triangles = Mesh(r.Outline) }).ToList(),
				Room2Site = new ViewUVTransformation { Origin = new ViewUVTransformationVec3(), UVec = new ViewUVTransformationVec3 { X = 1 }, VVec = new ViewUVTransformationVec3 { Z = 1 } }
			};
		}

		// <mesh coords="x y x y …" indices="i j k …"/>
		static string Mesh(List<double> outline)
		{
			var points = Enumerable.Range(0, outline.Count / 2).Select(i => new Double2(outline[2 * i], outline[2 * i + 1])).ToList();
			var indices = points.Count < 3 ? new int[0] : Mesher2DLibTess.Triangulate(new List<List<Double2>> { points });
			string F(double v) => v.ToString(CultureInfo.InvariantCulture);
			return "<mesh coords=\"" + string.Join(" ", points.Select(p => F(p.X) + " " + F(p.Y))) + "\" indices=\"" + string.Join(" ", indices) + "\"/>";
		}
	}

	public partial class MobileService
	{
		public BIMCheckResult CheckBIMUniqueID(int buildingBaseID, string uniqueID)
		{
			var building = c.Buildings.FirstOrDefault(b => b.BIM_BuildingBaseID == buildingBaseID && buildingBaseID > 0) ?? throw new Fault("UnknownObject", "Unknown BIM building: " + buildingBaseID);
			var element = c.BimElements.FirstOrDefault(e => e.BuildingMasterID == building.MasterID && e.UniqueID == uniqueID);
			var asset = c.Assets.FirstOrDefault(a => a.RelatedBuildingMasterID == building.MasterID && a.ElementID == uniqueID);
			if (element == null && asset == null)
				throw new Fault("UnknownObject", "Unknown BIM element: " + uniqueID);
			return new BIMCheckResult
			{
				UniqueID = uniqueID,
				BimID = element?.ExternalID.ToString() ?? "",
				AssetReport = asset == null ? null : GetAssetReport(asset.MasterID),
				BIMElement = element
			};
		}
	}
}
