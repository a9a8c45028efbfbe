/*
 * Connects the drawing page's 3D cube view, 3D filter popup, AR page and page lifecycle to the
 * view model's shared Selection. Cube view events (select, rotate, move) close the 3D callout,
 * write the target position, camera direction and map position into Selection, and redraw the tile
 * view's direction arrow. UpdateCubeView works the other way, applying hidden colors, the marked
 * element, world position and camera direction from Selection to the cube view. Opening AR first
 * waits for the cube view's GPU buffers to be released, then hides the Android OpenGL renderers
 * until the AR page is popped.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BIMProxy;
using Common.BimEngine;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Resources;
using Common.Utilities;
using Common.Views.Popups;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using FFImageLoading.Forms;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Controls;
using FM.Service;
using FMApp.Common.Helpers;
using FMApp.Common.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using static Common.DependencyServices.DependencyServiceFactory;

namespace FMApp.Common.Views
{
    public partial class DrawingPage : ExtendedContentPage
    {
		/// <summary>
		/// Marks the tapped element and redraws in free mode, then asks the view model for the
		/// element's details; the callback switches to the main thread because it updates UI
		/// controls.
		/// </summary>
		private void CubeView_ElementSelected(object sender, int element)
        {
            ElementFilter?.SetMarked(element);
            if (CubeView?.FreeMode == true)
            {
                CubeView?.RequestRefresh(true);
            }

            ViewModel.GetElementName(element, (title, assetReport, bimElement) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Cleared first so an asset from an earlier tap is not kept when this element
                    // has no asset report; the early return for a missing callout leaves it
                    // cleared.
                    selectedAsset = null;
                    if (Callout3D == null) {return;}
                    if (assetReport != null)
                    {
                        selectedAsset = assetReport.Asset;
                        // Shows one asset item keyed by the master ID; when there is no asset
                        // report, Items keeps its previous value.
                        Callout3D.Items = new List<DrawingCalloutItem> { new DrawingCalloutItem { Text = assetReport.Asset.Name, ID = assetReport.MasterID, Detail = assetReport.Asset.Detail, TypeID = (int)ItemType.ASSET, Icon = "Dot_Brown.png"} };
                    }

                    selectedBimElement = bimElement;
                    Callout3D.TitleText = title;
                    Callout3D.TitleIcon = "Info.png";

                    // The primary button shows in drawing mode only when registrations may be
                    // created, and in template mode regardless of that.
                    var showRegistrationButton = ViewModel.Mode == Mode.DRAWING && ViewModel.CanCreateRegistrations;
                    Callout3D.ShowPrimaryButton = showRegistrationButton || ViewModel.Mode == Mode.TEMPLATE;

                    // Sized after title and items are set so the callout fits its new content.
                    Callout3D.ComputeSize((int)MainGrid.Width, (int)MainGrid.Height, null);
                    ViewModel.Selection.TargetPosition = CubeView.ClickPosition;
                });
            });
        }

        /// <summary>
        /// Rotating moves the callout's anchor, so the callout closes; the new camera direction is
        /// saved to the selection and the tile view arrow turns to match.
        /// </summary>
        private void CubeView_Rotated(object sender, Double2 e)
        {
            CloseCallout3D(true);
            ViewModel.Selection.CameraDirection = CubeView.CameraDirection;
            TileViewShowSpot(ResourceManager.Type.DIRECTION_ARROW);
        }

        /// <summary>
        /// Converts the cube view's new 3D position to a 2D map position through the selection's
        /// mapping; without a mapping only the callout is closed.
        /// </summary>
        private void CubeView_Moved(object sender, Double3 e)
        {
            CloseCallout3D(true);

            if (this.ViewModel.Selection?.Mapping == null) {
                return;
            }
            
            var oldPos = this.ViewModel.Selection.MapPosition;
            var newPos = this.ViewModel.Selection.Mapping?.To2D(e);
            ViewModel.SetMapPosition(newPos);
            
            // Map movement since the previous position, for example old (10,5) and new (12,5) give
            // (2,0); when there was no previous position the delta stays null.
            var delta = oldPos == null ? oldPos : this.ViewModel.Selection.MapPosition - oldPos;
            TileViewShowSpot(ResourceManager.Type.DIRECTION_ARROW, delta);
        }


		/// <summary>
		/// Completes the task awaited in DisposeGPUBuffers; TrySetResult does not throw if the task
		/// is already completed.
		/// </summary>
		private void CubeView_GPUBuffersDisposed(object sender, EventArgs eventArgs)
		{
			disposeGPUTcs.TrySetResult(true);
		}

        /// <summary>
        /// Does nothing while 3D is hidden; with setPosition false only hidden colors and the
        /// marked element are applied.
        /// </summary>
        private void UpdateCubeView(bool setPosition = true)
        { 
            if (ViewModel.Showing3D == false)
            {
                return;
            }
            if (ViewModel.Selection.PeeledColors != null)
            {
	            foreach (var color in ViewModel.Selection.PeeledColors)
	            {
		            ElementFilter.AddHidden(color);
	            }
			}

            // IDs of zero or below mean no element is selected.
            if (ViewModel.Selection.ElementID > 0)
            {
                ElementFilter.SetMarked(ViewModel.Selection.ElementID);
            }
            
            if (setPosition)
            {
	            // Precedence: model center when there is no mapping, then the stored world
	            // position, then the map position converted to 3D, and finally model center with
	            // an error report when the map position is missing too.
	            RalsaRo.Geometry3D.Double3 position;
	            if (ViewModel.Selection.Mapping == null)
	            {
		            position = CubeView.GetModelCenterPoint();
	            }
	            else if (ViewModel.Selection.WorldPosition.HasValue)
                {
                    position = ViewModel.Selection.WorldPosition.Value;
                }
	            else
	            {
		            if (ViewModel.Selection.MapPosition == null)
		            {
			            DaluxUtil.ReportError("ViewModel.Selection.MapPosition is null");
			            position = CubeView.GetModelCenterPoint();
		            }
		            else
                        {
                            position = ViewModel.Get3DPosition(ViewModel.Selection.MapPosition.Value);
                        }
					}

                // Stored so later calls reuse it; calling CubeView_Moved directly syncs the map
                // position and tile arrow as a user move would.
                ViewModel.Selection.WorldPosition = position;
                CubeView.SetPosition(position);
                CubeView_Moved(this, position);

                if (ViewModel.Selection.CameraDirection != null)
                {
                    CubeView.CameraDirection = ViewModel.Selection.CameraDirection.Value;
                    TileViewShowSpot(ResourceManager.Type.DIRECTION_ARROW);
                }
			}
		}

        /// <summary>
        /// Closes the callout, reapplies the 3D state and rearranges the layout for whether 3D is
        /// showing.
        /// </summary>
        private void ViewModel_ToggledFullScreen(object sender, EventArgs eventArgs)
        {
            CloseCallout3D(true);
            UpdateCubeView();
            UpdateLayout(ViewModel.Showing3D);
        }

        /// <summary>
        /// Only filters with a positive ID are offered; FreeSupported is false when the view model
        /// has no value.
        /// </summary>
        private void ViewModel_Filter3DClicked(object sender, Filter3DArguments arg)
        {
            var filterViewModel = new Filter3DViewModel
            {
                Selection = ViewModel.Selection,
                Filters = arg.Filters?.Where(x => x.ID > 0).ToList(),
                CurrentFilterID = ElementFilter?.FilterID,
                IsCubeSelected = false,
                FreeSupported = ViewModel.FreeModeSupported.GetValueOrDefault(),
                CheckmarkSelectedMode = arg.CheckmarkSelectedMode
            };

            var page = new Filter3DPage(filterViewModel);
            // These three handlers are removed in CloseFilter3D whichever way the popup ends.
            page.FilterSelected += Filter3D_FilterSelected;
            page.WhiteModeSelected += Filter3D_WhiteModelSelected;
            page.Closed += Filter3D_Closed;
            Device.BeginInvokeOnMainThread(() => Navigation.PushPopupAsyncFixed(page));
        }

        /// <summary>
        /// The popup closed itself, so handlers are detached without popping it again.
        /// </summary>
        private void Filter3D_Closed(object sender, EventArgs e)
        {
            CloseFilter3D(sender as Filter3DPage, false);
        }
        
        /// <summary>
        /// A null filter gives filter ID 0. In 3D the element filter is rebuilt at once; otherwise
        /// the free viewer is started for the selection's building.
        /// </summary>
        private void Filter3D_FilterSelected(object sender, ViewElementFilter filter)
        {
            CloseFilter3D(sender as Filter3DPage);

            ViewModel.Selection.PeeledColors?.Clear();
            ViewModel.ViewFilterID = filter?.ID ?? 0;

            if (ViewModel.Showing3D)
            {
				CreateElementFilter(ViewModel.ViewFilterID);
			}
            else
            {
                FreeViewerHandler.BIMBuildingBaseID = ViewModel.Selection.BuildingFM.BIM_BuildingBaseID;
                FreeViewerHandler.Start();
            }
        }

        /// <summary>
        /// Resets to filter ID 0 with no peeled colors; unlike a chosen filter it does not rebuild
        /// the element filter or start the viewer here.
        /// </summary>
        private void Filter3D_WhiteModelSelected(object sender, EventArgs e)
        {
            CloseFilter3D(sender as Filter3DPage);

            ViewModel.Selection.PeeledColors?.Clear();
            ViewModel.ViewFilterID = 0;
		}

        private void CloseFilter3D(Filter3DPage page, bool pop = true)
        {
            page.Closed -= Filter3D_Closed;
            page.FilterSelected -= Filter3D_FilterSelected;
            page.WhiteModeSelected -= Filter3D_WhiteModelSelected;

            if(pop)
            {
                Navigation.PopPopupAsyncFixed();
            }
        }

        /// <summary>
        /// AR starts only when no not-supported reason is set (null, empty or whitespace);
        /// otherwise the reason is shown as an error alert.
        /// </summary>
        private void ViewModel_AugmentedRealityClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ViewModel.ARNotSupportedReason))
            {
                TwinBIMInfoPopup.Show(OpenAR, () => { });
                return;
            }

            DisplayAlert(L.T("Error"), ViewModel.ARNotSupportedReason, L.T("OK"));
        }

        /// <summary>
        /// Requires free model data. The continuation runs on the main thread because it builds and
        /// pushes the modal AR page, then hides the OpenGL renderers.
        /// </summary>
        private void OpenAR()
        {
            if (ViewModel.FreeModelData == null) {return;}

            DisposeGPUBuffers().ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
            {                
                var arPage = new ARPage(TileView, ViewModel.Selection, ViewModel.FreeModelData, ViewModel.ViewFilterID);
                var arNavigation = new ExtendedNavigationPage(arPage);
                arPage.Popped += ARPage_OnPopped;
                Navigation.PushModalAsyncFixed(arNavigation, true, false);
                SetOpenGLVisibility(false);
            }));
        }

        /// <summary>
        /// Unsubscribing lets the popped AR page be released; renderers come back for this page.
        /// </summary>
        private void ARPage_OnPopped(object sender, EventArgs e)
        {
            ((ARPage)sender).Popped -= ARPage_OnPopped;
            SetOpenGLVisibility(true);
        }

        private void StatusBar_OnSizeChanged(object sender, EventArgs e)
        {
            UpdateButtonMargins();
        }

        /// <summary>
        /// On iOS a status bar overlay replaces the hidden navigation bar and the buttons padding
        /// becomes 24.
        /// </summary>
        public void HideNavigation()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            if (Device.RuntimePlatform == Device.iOS)
            {
				StatusBarOverlay.IsVisible = true;
				ViewModel.ButtonsPadding = 24;
            }
		}

		/// <summary>
		/// Top 2D stacks get a 5 margin plus the status stack height on top, e.g. a 30-high status
		/// stack gives a top margin of 35; the center stack is limited to the device's shorter side
		/// so it fits in either orientation.
		/// </summary>
		private void UpdateButtonMargins()
		{
			var margin = new Thickness(5);

			var safeAreaInset = AppUtils.GetSafeAreaInset();
			var size = AppUtils.GetDeviceDimensions();
            var size2DMargin = global::Common.Utilities.Utilities.Add(margin, new Thickness(0, PageStatusStackLayout?.Height ?? 0, 0, 0));

            // The overlay covers exactly the safe-area top inset.
            StatusBarOverlay.HeightRequest = safeAreaInset.Top;
            Stack2DTopCenterButtons.Margin = size2DMargin;
            Stack2DTopRightButtons.Margin = size2DMargin;
			Stack2DTopLeftButtons.Margin = size2DMargin;

			Stack3DBottomLeftButtons.Margin = margin;

			Stack2DTopCenterButtons.WidthRequest = Math.Min(size.Width, size.Height);
        }

        /// <summary>
        /// Only Android renderers are toggled; other platforms are unaffected.
        /// </summary>
        protected void SetOpenGLVisibility(bool visible)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
				CubeView?.SetRendererVisibility(visible);
				TileView?.SetRendererVisibility(visible);
            }
        }

        protected override void OnAppearing()
        {
            // While a modal page such as AR is on top, appearance is ignored so the renderers stay
            // hidden.
            if (Navigation.ModalStack.Any()) {return;}

            SetOpenGLVisibility(true);
            BreadcrumbUtilities.UpdateBreadcrumb();
            // On first appearance without a selection the drawing selection opens once;
            // forcedSelection stops it reopening on later appearances.
            if (ViewModel.Selection == null && forcedSelection == false)
            {
                forcedSelection = true;
                ViewModel_DrawingSelectionClicked(null, new Xamarin.Forms.Point());
            }

            UpdateRegistrations();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Navigation.ModalStack.Any()) {return;}

            SetOpenGLVisibility(false);
            base.OnDisappearing();
        }

        public override string ToString()
        {
            return base.ToString() + 
                " DrawingExternalID=" + ViewModel.Selection?.DrawingExternalID +
                " Location=" + ViewModel?.Selection?.ToLocationText(" ► ") + 
                " ";
        }

        /// <summary>
        /// Unsubscribing from the filter cache stops cache changes from reaching this disposed
        /// page.
        /// </summary>
        public override void DisposePage()
        {
            base.DisposePage();

            TileView?.Dispose();
            CubeView?.Dispose();
            FreeViewerHandler = null;
            UserCache.Instance.FilterItemCache.CacheChanged -= FilterItemCache_CacheChanged;
		}

	    public async Task DisposeGPUBuffers()
	    {
			// Only continue if cube view is available and 3D is showing. Otherwise there will be no signals.
		    if (!CanDisposeGPUBuffers) { return; }
			
		    // A new source per call; waiting on either the disposed event or 500 ms means a
		    // missing signal cannot block AR for long.
		    disposeGPUTcs = new TaskCompletionSource<bool>();
            CubeView.DisposeGPUBuffers();
            await Task.WhenAny(disposeGPUTcs.Task, Task.Delay(500));
	    }

        /// <summary>
        /// True only with a cube view present and 3D showing, the case in which the disposed event
        /// is raised.
        /// </summary>
        public bool CanDisposeGPUBuffers => CubeView != null && ViewModel.Showing3D;
    }
}
