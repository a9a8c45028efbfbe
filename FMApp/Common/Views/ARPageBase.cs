/*
 * Base for an AR page that shows the building model in a ThreeDView driven by an AR camera
 * controller, with subclasses supplying the callout, names, levels, rooms and registration
 * handling. The constructor builds the view model from the passed selection and adds the scene
 * view. SceneReady then loads the scene and applies the view filter and the peeled elements. The
 * first OnAppearing checks for rooms, drops the camera onto a floor and starts AR. Selecting an
 * element shows Callout3D, and tapping empty space hides it and clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BIMProxy;
using Common.AR;
using Common.BimEngine;
using Common.BimEngine.Loader;
using Common.Controls;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using FMApp.DependencyServices;
using RalsaRo.Geometry3D;
using Xamarin.Forms;

namespace Common.Views
{
    public abstract class ARPageBase : ExtendedContentPage
    {
        /// <summary>
        /// StartAR subtracts this again from the camera eye height to get the floor height for
        /// mapping.
        /// </summary>
        const double EyeHeight = 1.6;

        protected readonly Grid MainGrid = new Grid();
        protected readonly IAugmentedRealityService AR = DependencyService.Get<IAugmentedRealityService>();
        protected readonly Controller arCam = new Controller();
        protected readonly ThreeDView SceneView;
        protected Drawer Callout3D;
        protected PickInfo pickInfo;
        ElementFilter elementFilter;
        /// <summary>
        /// Set on the first appearance, so placement and the AR start happen once even when the
        /// page reappears.
        /// </summary>
        bool placed;

        protected ARPageBase(BimSelection selection, LoadedModelData freeModelData, int viewFilterID)
        {
            ViewModel = new ARViewModel { Selection = selection, FreeModelData = freeModelData, ViewFilterID = viewFilterID };
            BindingContext = ViewModel;
            Title = L.T("TwinBIM");
            ToolbarItems.Add(new ToolbarItem(L.T("Close"), null, Close));

            SceneView = new ThreeDView(SceneReady) { Camera = arCam };
            SceneView.Tapped += SceneView_Tapped;
            SceneView.ElementSelected += SceneView_ElementSelected;
            MainGrid.Children.Add(SceneView);
            Content = MainGrid;

            CreateCallout3D();
        }

        public ARViewModel ViewModel { get; }

        protected abstract void CreateCallout3D();

        public abstract void CreateRegistration();

        protected abstract string GetElementName(int elementID);

        protected abstract Task<List<ViewLevel>> GetBimLevels();

        protected abstract Task<List<ResponseRoom>> GetBimRooms();

        protected abstract void ReportErrorOnBuilding();

        protected abstract void UpdateElementProperties();

        /// <summary>
        /// Callback from the scene view once it can load. The filter is built after SetScene from
        /// the scene view's engine. Peeled elements carry over as hidden, and the camera goes to
        /// the saved world position or else the model center.
        /// </summary>
        void SceneReady()
        {
            var buildingID = ViewModel.Selection.BuildingFM.BIM_BuildingBaseID;
            SceneView.SetScene(buildingID, ViewModel.FreeModelData);
            SceneView.FreeMode = true;
            elementFilter = new ElementFilter(SceneView.engine);
            elementFilter.SetFromFile(buildingID, ViewModel.ViewFilterID);
            foreach (var element in ViewModel.Selection.PeeledColors ?? new List<int>())
            {
                elementFilter.AddHidden(element);
            }

            SceneView.SetPosition(ViewModel.Selection.WorldPosition ?? SceneView.GetModelCenterPoint());
            if (ViewModel.Selection.CameraDirection != null)
            {
                SceneView.CameraDirection = ViewModel.Selection.CameraDirection.Value;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // AR resumes on every appearance; the rest runs only on the first.
            AR?.OnResume();

            if (placed)
            {
                return;
            }
            placed = true;

            var rooms = await GetBimRooms();
            // When no level holds rooms, the building is reported as unusable and AR is not
            // started.
            if (rooms == null || !rooms.Any(x => x?.Rooms?.Any() == true))
            {
                ReportErrorOnBuilding();
                return;
            }

            // stand on the floor of the highest level below the camera
            var position = SceneView.Position;
            // Null when GetBimLevels returns null, and then the position is left alone. For
            // example, with levels at 0 and 3 and the camera at Y 4.6, the camera moves to Y 3 +
            // 1.6 = 4.6.
            var floor = (await GetBimLevels())?.Where(x => x.Elevation <= position.Y).Max(x => x.Elevation);
            if (floor != null)
            {
                SceneView.SetPosition(new Double3(position.X, floor.Value + EyeHeight, position.Z));
            }
            AR?.IsARAvailable(StartAR, ARFailed);
        }

        void StartAR()
        {
            // The mapping updater gets the floor height, which is the camera eye Y minus
            // EyeHeight; AR resumes only if Init succeeds.
            if (AR.Init(arCam, new MappingUpdater(arCam, arCam.EyePos.Y - EyeHeight), ARFailed))
            {
                AR.OnResume();
            }
        }

        /// <summary>
        /// Every failure status shows the same alert; the status value is not inspected.
        /// </summary>
        void ARFailed(ARStatus status)
        {
            DisplayAlert(L.T("AR not supported"), L.T("AR needs access to the camera and an up-to-date ARCore."), L.T("OK"));
        }

        protected override void OnDisappearing()
        {
            AR?.OnPause();
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            Close();
            return true;
        }

        /// <summary>
        /// Stops AR before popping the modal page, then calls OnPopped.
        /// </summary>
        async void Close()
        {
            AR?.Stop();
            await Navigation.PopModalAsync();
            OnPopped();
        }

        void SceneView_Tapped(object sender, Point? point)
        {
            if (point == null)
            {
                CloseCallout3D(true);
            }
        }

        void SceneView_ElementSelected(object sender, int elementID)
        {
            // The pick position has the model render offset subtracted, moving it from render
            // coordinates into model coordinates; with no model data nothing is subtracted.
            pickInfo = new PickInfo { ElementID = elementID, Position = (SceneView.ClickPosition - (ViewModel.FreeModelData?.RenderOffset ?? Double3.Zero)).ToFloat3() };
            elementFilter?.SetMarked(elementID);

            Callout3D.Title = GetElementName(elementID);
            // An empty name from the subclass shows a busy title instead.
            Callout3D.ShowBusyTitle = string.IsNullOrEmpty(Callout3D.Title);
            Callout3D.IsVisible = true;
            Callout3D.TranslationY = 0;
            UpdateElementProperties();
        }

        protected void CloseCallout3D(bool deselect)
        {
            Callout3D.IsVisible = false;
            // The callout is moved far off screen as well as hidden; showing it sets the offset
            // back to 0.
            Callout3D.TranslationY = 100000;
            if (deselect)
            {
                elementFilter?.SetMarked(0);
                SceneView.DeselectElement();
            }
        }

        /// <summary>
        /// Hides the selected element now and records it in the selection, so SceneReady hides it
        /// again in a later scene; the selection ignores ids of 0 or less.
        /// </summary>
        protected void Peel()
        {
            ViewModel.Selection.AddElementToPeeling();
            elementFilter?.AddHidden(ViewModel.Selection.ElementID);
            CloseCallout3D(true);
        }

        /// <summary>
        /// Attaches a one-shot handler that detaches itself before passing the bytes to done. The
        /// handler is attached before TakeScreenshot is called, so a result that arrives at once is
        /// still caught.
        /// </summary>
        protected void TakeScreenshot(Action<byte[]> done)
        {
            EventHandler<byte[]> taken = null;
            taken = (sender, screenshot) =>
            {
                SceneView.ScreenshotTaken -= taken;
                done(screenshot);
            };
            SceneView.ScreenshotTaken += taken;
            SceneView.TakeScreenshot();
        }
    }
}
