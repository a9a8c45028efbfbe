/*
 * Shows the actions available for a scanned helpdesk object and opens the page for the one chosen.
 * The page builds a view model from the object, subscribes to its events, binds to it and then
 * starts it. Whenever the view model reports a new action list, the page rebuilds an "Actions"
 * form section with one tappable entry per action. Both a tap and the view model's ExecuteAction
 * event lead to the same method, which picks a target page and pushes it. On error the page shows
 * an alert and closes itself.
 */
using Common.Controls;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Common.Views;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.Assets.Views;
using FMApp.PreventiveMaintenance.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrResultPage : ContentPage
    {
        private ViewModels.QrResultViewModel ViewModel;

        public QrResultPage(HelpdeskObjectInfo obj)
        {
            ViewModel = new ViewModels.QrResultViewModel(obj);
            // The handlers are attached before Initialize runs, so events raised during
            // initialization still reach the page.
            ViewModel.ActionsUpdated += UpdateActions;
            ViewModel.OnError += ViewModel_OnError;
            ViewModel.ExecuteAction += ExecuteAction;

            BindingContext = ViewModel;

            InitializeComponent();

            ViewModel.Initialize();
        }

        private void ViewModel_OnError(object sender, string e)
        {
            // UI work is posted to the main thread, so the handler can be raised from any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The alert is not awaited, so the page is popped straight away rather than after
                // the user dismisses it.
                DisplayAlert(L.T("Error loading QR code data"), L.T("Could not load QR code info"), L.T("Cancel"));
                Navigation.PopAsyncFixed();
            });
        }

        private void UpdateActions(object sender, List<QrActionEnum> actions)
        {
            Device.BeginInvokeOnMainThread(() => {
                var sections = new List<FormSection>();

                var actionSection = new FormSection() { Title = L.T("Actions") };
                sections.Add(actionSection);

                // An empty list shows one entry with no click handler. It reads "Retrieving..."
                // until the view model sets ResponseReceived, and the "no actions" text after
                // that.
                if (!actions.Any())
                {
                    actionSection.Children.Add(new NavigateFormEntry()
                    {
                        Label = ViewModel.ResponseReceived ? L.T("No actions defined for this object") : L.T("Retrieving...")
                    });
                }
                else
                {
                    // The foreach variable is a fresh copy on each pass, so each entry's Clicked
                    // lambda keeps its own action.
                    foreach (var action in actions)
                    {
                        actionSection.Children.Add(new NavigateFormEntry()
                        {
                            Label = ViewModel.ActionToString(action),
                            Clicked = () => ExecuteAction(action)
                        });
                    }
                }

                // The whole section list is replaced on each update, so repeated events rebuild
                // the form instead of appending to it.
                this.EditView.Items = sections;
            });
        }

        /// <summary>
        /// Matches the event signature and forwards to the overload below.
        /// </summary>
        private void ExecuteAction(object sender, QrActionEnum action)
        {
            ExecuteAction(action);
        }

        private void ExecuteAction(QrActionEnum action)
        {
            var obj = ViewModel.HelpdeskObject;
            var isModal = false;

            Page page;

            switch (action)
            {
                case QrActionEnum.AddAssetToList:
                    page = new AssetReportPage(obj.MasterID, obj.AssetLabel);
                    break;
                case QrActionEnum.Workorder:
                    var workOrder = new EditWorkOrderViewModel(RpcUtilities.GetEmptyWorkOrder(), WorkOrderMobileAction.NewWorkOrderFromMobile);
                    // If no building is found, the placement falls back to ID 0 and an empty name.
                    var building = BuildingCache.Instance.GetBuilding(obj.BuildingMasterId);

                    // A Building object's ID is stored as the building part, and a Room object's
                    // ID as the room. Other object types leave the new work order with no
                    // placement.
                    switch (obj.ObjectType)
                    {
                        case CalbedexFmObjectTypeEnum.Building:
                            workOrder.SetPlacement(new PlacementResponse
                            {
                                BuildingMasterID = building?.MasterID ?? 0,
                                BuildingName = building?.Name ?? "",
                                BuildingPartMasterID = obj.MasterID,
                                BuildingPartName = obj.AssetLabel,
                                RoomName = obj.RoomName,
                            });
                            break;
                        case CalbedexFmObjectTypeEnum.Room:
                            workOrder.SetPlacement(new PlacementResponse
                            {
                                BuildingMasterID = building?.MasterID ?? 0,
                                BuildingName = building?.Name ?? "",
                                RoomMasterID = obj.MasterID,
                                RoomName = obj.RoomName,
                            });
                            break;
                    }

                    page = new EditWorkOrderPage(workOrder);
                    isModal = true;
                    break;
                case QrActionEnum.RegisterHelpdesk:
                    // This reuses the building variable declared in the Workorder case, because
                    // all cases of a switch share one scope.
                    building = BuildingCache.Instance.GetBuilding(obj.BuildingMasterId);
                    page = new EditTicketPage(new EditTicketViewModel(obj, building));
                    isModal = true;
                    break;
                default:
                    // Unhandled actions open nothing.
                    return;
            }
            
            Device.BeginInvokeOnMainThread(() =>
            {
                // Work order and ticket pages open modally inside an ExtendedNavigationPage. The
                // asset report page is pushed onto the current stack.
                if (isModal)
                {
                    Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
                }
                else
                {
                    Navigation.PushAsyncFixed(page);
                }
            });
                
        }
    }
}
