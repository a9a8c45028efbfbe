/*
 * Handles two actions on the drawing page: leaving it and tapping a map position. Going back works
 * only when a drawing is selected, and the view model is notified before the page is removed. A
 * map tap stores the zoom level and position in the view model. It then either marks the spot in
 * 3D, closes an already open 2D callout, or builds a new callout. The new callout lists nearby
 * registrations, narrowed by the user's cached filter items, and is titled from the tapped room in
 * the room report cache.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Resources;
using RalsaRo.Geometry2D;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Rooms.Caching;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using FFImageLoading;
using System;
using Common.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Common.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DrawingPage : ExtendedContentPage
	{
		private async void BackButton_OnButtonClicked(object sender, EventArgs e)
		{
			try
			{

				// When no drawing is selected, a toast is shown and the page stays open.
				if (!HasImages)
				{
					await CalbedexUtil.ShowToast(CalbedexUtil.NoDrawingsToBrowseMessage);
					return;
				}



				// The view model is told before the page leaves the navigation stack; with any
				// other binding context the call is skipped.
				var vm = BindingContext as DrawingPageViewModel;
				vm?.OnLeavePage();

				Navigation.RemovePage(this);

			}
			catch (Exception ex)
			{
				Console.WriteLine();
			}
		}

		bool HasImages => ViewModel.IsDrawingSelected;

        bool IncludeFilterItem(FilterItem item)
        {
            return Filter.IncludeItem(item);
        }

        void CloseCalloutAndOpenFree3D()
        {
            CloseCallout2D();
            OpenFree3D();
        }

        async void SetMapPosition(Double2 mapPosition)
        {
            var canvasPoint = TileView.MapToCanvasSpace(mapPosition);
            var canvasScaled = new Double2(canvasPoint.X / TileView.TileRenderPixelScale(), canvasPoint.Y / TileView.TileRenderPixelScale());
            // Dividing by the render pixel scale and multiplying back gives the canvas point
            // again, e.g. canvas (300, 150) at scale 2 gives (150, 75) and then (300, 150).
            var renderSpace = new Double2(canvasScaled.X, canvasScaled.Y) * TileView.TileRenderPixelScale();

            ViewModel.Selection.ZoomLevel = TileView.ZoomLevel;
            ViewModel.SetMapPosition(mapPosition);

            CloseCallout3D();
            // In 3D the tap moves the red spot; otherwise an open 2D callout is closed by this
            // tap, and only a tap with no callout open builds a new one.
            if (ViewModel.Showing3D)
            {
                TileViewShowSpot(ResourceManager.Type.Red);
                UpdateCubeView();
                TileView.DeselectRoom();
            }
            else if (Callout2D != null)
            {          
                CloseCallout2D();
                TileView.DeselectRoom();
            }
            else
            {
                CloseCallout2D();
                CreateCallout2D();

                var registrations = ViewModel.GetNearestRegistrations(
                    renderSpace,
                    TileView.MapToCanvasSpace,
                    TileView.ZoomLevel
                );
                var callouts = registrations;

                var filterItems = UserCache.Instance.FilterItemCache.FilterItems;

                // With cached filter items, only registrations whose master ID matches an included
                // item are kept, e.g. 5 nearby with 2 matching gives 2 callouts. With no cached
                // items, every nearest registration is shown.
                if (filterItems != null)
                {
                    var filtered = filterItems.Where(item => Filter.IncludeItem(item)).ToList();
                    callouts = new List<DrawingCalloutItem>();

                    foreach (var item in registrations)
                    {
                        if (filtered.Any(x => x.CompareMasterID(item)))
                        {
                            callouts.Add(item);
                        }
                    }
                }

                Callout2D.Items = callouts;

                var selectedRoomMasterID = TileView.SelectedRoomFromMapPosition(mapPosition); // can return null
                ViewModel.SelectedRoomMasterID = selectedRoomMasterID;

                // A null master ID is looked up as the default value 0.
                var room = RoomReportCache.Instance.GetRoom(selectedRoomMasterID.GetValueOrDefault());

                if (room != null)
                {
                    // The title is the trimmed room number, or a localized placeholder, followed
                    // by the room name in parentheses, or the category text when the name is
                    // blank, e.g. "101 (Office)".
                    string roomNumber = "< " + L.T("No room number") + " >";
                    if (!string.IsNullOrEmpty(room.RoomNumber?.Trim()))
                    {
                        roomNumber = room.RoomNumber?.Trim();
                    }

                    string roomNameParenteses = "";

                    if (!string.IsNullOrEmpty(room.RoomName?.Trim()))
                    {
                        roomNameParenteses = "(" + room.RoomName + ")";
                    }

                    if (string.IsNullOrEmpty(room.RoomName?.Trim()))
                    {
                        if (!string.IsNullOrEmpty(room.CategoryText?.Trim()))
                        {
                            roomNameParenteses = "(" + room.CategoryText + ")";
                        }
                    }

                    Callout2D.TitleText = $"{roomNumber} {roomNameParenteses}";
                    Callout2D.SubtitleText = room.AreaText;
                }
                else if (selectedRoomMasterID > 0)
                {
                    CloseCallout2D();
                    TileView.DeselectRoom();

                    mapPosSavedForRoom = mapPosition;
                    waitingForRoomUpdate = true;
                    await UnloadedRoomClicked(null, null);
                    return;
                }

                Callout2D.ShowInfoButton = room != null;
                // The primary button shows in Markup mode, and in Tasks mode only with creation
                // access and permission to create registrations.
                Callout2D.ShowPrimaryButton = (!UserCache.Instance.Settings.NoCreationAccess && ViewModel.Mode == Mode.Tasks && ViewModel.CanCreateRegistrations) || ViewModel.Mode == Mode.Markup;
                // Fits the callout in the tile view minus 60 pixels of height, anchored at the tap
                // converted back to view units.
                Callout2D.ComputeSize((int)TileView.Width, (int)TileView.Height - 60, (int)(renderSpace.X / TileView.TileRenderPixelScale()), (int)(renderSpace.Y / TileView.TileRenderPixelScale()), Callout2D.HasControls);
                TileView?.RequestRefresh();
                Callout2D.TitleIcon = "Info.png";
            }
        }
	}
}
