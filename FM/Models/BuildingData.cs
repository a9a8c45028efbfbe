/*
 * Holds one building's loaded data: levels, drawings, models, drawing hierarchy and room sets per
 * level. Rooms come from the ProxyClient asynchronously and are merged by AddRooms, which keeps
 * one RoomData per level ID. Lookup helpers map a drawing's external ID to the drawing, its level
 * and the model whose fragments contain it. GetLevel(Double3) maps a viewer height to a level.
 */
namespace FM.Models
{
	using System.Collections.Generic;
	using System.Linq;
    using BIMProxy;
	using RalsaRo.RPC;
	using RalsaRo.Geometry3D;
	using FM.Service;

	//bruges til preload + generelt i FM App
	public class BuildingData
	{
		public BIMProxy.ViewBuilding Building { get; set; }
		public BIMProxy.BuildingStatusEnum Status { get; set; }
		public List<BIMProxy.ViewLevel> Levels { get; set; }
		public List<ViewDrawing> Drawings { get; set; }

		public List<BIMProxy.ViewBuildingModel> Models { get; set; }

		public List<DrawingHierarchyItem> DrawingHierarchy { get; set; }

		public List<RoomData> Rooms { get; set; }

		/// <summary>
		/// Starts a room request for each placed level; the callback runs from the client's
		/// AllCompleted event, not per level.
		/// </summary>
		public void GetRooms(ProxyClient bimClient, System.Action callback)
		{
			bimClient.AllCompleted += (a, b) =>
			{
				callback?.Invoke();
			};

			foreach (var level in Levels ?? new List<ViewLevel>())
			{
				if (level.IsPlaced())
				{
					bimClient.BeginRoomGetForLevel(level.ID, (e, x) => { }, (r) => { AddRooms(level, r); });
				}
			}
		}

		/// <summary>
		/// The callback can run twice, once at once with cached rooms and again when the server
		/// replies. Unplaced levels are never requested from the server.
		/// </summary>
		public void GetRooms(ProxyClient bimClient, ViewLevel level, System.Action<RoomData> callback, bool includeCachedRooms, bool includeFromServer)
		{

			if (includeCachedRooms)
			{
				var currentRooms = Rooms?.FirstOrDefault(x => x.LevelID == level.ID);
				if (currentRooms != null)
				{
					callback(currentRooms);
				}
			}
			if (includeFromServer && level.IsPlaced())
			{
				bimClient.BeginRoomGetForLevel(level.ID, (e, x) => { }, (r) => { var rooms = AddRooms(level, r); callback(rooms); });
			}

		}

		private RoomData AddRooms(ViewLevel level, ResponseRoom r)
		{
			if (Rooms == null) Rooms = new List<RoomData>();

			// Removing first ensures a level ID appears at most once in Rooms, so newer server
			// data replaces the cached set.
			Rooms.RemoveAll(x => x.LevelID == level.ID);

			var rooms = new RoomData { Rooms = r.Rooms, Room2Site = r.Room2Site, LevelID = level.ID };

			Rooms.Add(rooms);

			return rooms;
		}

		public ViewBuildingModel GetBuildingModel(ViewDrawing drawing)
		{
			if (drawing == null)
				return null;
			// Returns the first model with a fragment whose ID equals the drawing's FragmentID.
			return Models?.FirstOrDefault(m => m.Fragments.Any(f => f.ID == drawing.FragmentID));
		}

		public ViewBuildingModel GetBuildingModel(string drawingExternalID)
		{
			var drawing = GetDrawing(drawingExternalID);
			return GetBuildingModel(drawing);
		}

		public ViewDrawing GetDrawing(string drawingExternalID)
		{
			return Drawings?.FirstOrDefault(x => x.ExternalID == drawingExternalID);
		}

		public ViewLevel GetLevel(ViewDrawing drawing)
		{
			// A LevelExternalID of "0" is treated like a missing one.
			if (drawing == null || string.IsNullOrEmpty(drawing.LevelExternalID) || drawing.LevelExternalID == "0") return null;
			return Levels?.FirstOrDefault(x => x.ExternalID == drawing.LevelExternalID);
		}

		public ViewLevel GetLevel(string drawingExternalID)
		{
			var drawing = GetDrawing(drawingExternalID);
			return GetLevel(drawing);
		}

		/// <summary>
		/// Returns the level whose elevation is below eye.Y while the next level's is not. With
		/// elevations 0, 3 and 6 and eye.Y 4, level 0 is skipped because 4 &gt;= 3, and level 1 is
		/// returned because 4 &lt; 6. An eye at or below the lowest elevation gets null, and one
		/// above the top gets the last level.
		/// </summary>
		public ViewLevel GetLevel(Double3 eye)
		{
			for (var i = 0; i < Levels.Count; i++)
			{
				if (eye.Y > Levels[i].Elevation)
				{
					if (i < Levels.Count - 1)
					{
						if (eye.Y >= Levels[i + 1].Elevation) continue;
					}

					return Levels[i];
				}
			}
			return null;
		}
	}

	public class RoomData
	{
		public List<ViewRoom> Rooms { get; set; }
		public ViewUVTransformation Room2Site { get; set; }
		public int LevelID { get; set; }
	}
}
