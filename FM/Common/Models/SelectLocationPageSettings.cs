/*
 * Options for a location-selection page: which selection type it offers, whether to show the
 * selected lot name and zoom to building or lot bounds, and the colors for normal and selected
 * buildings and lots.
 */
using System;
using RalsaRo.Geometry2D;
using FM.Common.Caching;
using FM.Common.Controls;
using FM.Common.ViewModels;
using FM.Database;
using FM.Service;
using Xamarin.Forms;

namespace FM.Common.Models
{
	public class SelectLocationPageSettings
	{
		public bool ShowSelectedLotName = true;
		public bool ZoomToBoundsForBuilding = true;
		public bool ZoomToBoundsForLot = true;
		public uint BuildingColor = 0x99005588u;
		public uint SelectedBuildingColor = 0x99FF0000u;
		public uint LotColor = 0x99005588u;
		public uint SelectedLotColor = 0x99FF0000u;
		public SelectLocationType Type = SelectLocationType.BuildingLotAndGps;
		/// <summary>
		/// This initializer reads WS.IsHelpDesk when each instance is created; the one-argument
		/// constructor keeps it, the two-argument one overrides it.
		/// </summary>
		public LocationContext LocationContext = WS.IsHelpDesk ? LocationContext.HelpDesk : LocationContext.Working;

		public SelectLocationPageSettings(SelectLocationType type)
		{
			Type = type;
		}

		public SelectLocationPageSettings(SelectLocationType type, LocationContext locationContext)
		{
			Type = type;
			LocationContext = locationContext;
		}
	}
}
