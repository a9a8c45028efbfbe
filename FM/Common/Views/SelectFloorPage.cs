/*
 * Popup that lists a building's floors and reports the one that was tapped. The constructor passes
 * the building ID, the selected floor ID and the showAllFloors flag to a SelectFloorViewModel and
 * takes its title. It binds a list of text cells to the view model's SearchedItems, showing each
 * item's Name and Accessory.
 */
using System;
using Common.Extensions;
using FM.Common.ViewModels;
using FM.Service;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace FM.Common.Views
{
    public class SelectFloorPage : PopupPage
    {
        public event EventHandler<FloorInfo> FloorSelected;

        public SelectFloorPage(int buildingMasterId, int selectedFloorMasterID, bool showAllFloors)
        {
            var viewModel = new SelectFloorViewModel(buildingMasterId, selectedFloorMasterID, showAllFloors);
            BindingContext = viewModel;
            Title = viewModel.PageTitle;

            var list = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, nameof(FloorItem.Name));
                    cell.SetBinding(CellExtensions.AccessoryProperty, nameof(FloorItem.Accessory));
                    return cell;
                })
            };
            list.SetBinding(ListView.ItemsSourceProperty, nameof(viewModel.SearchedItems));
            // The cast uses as, so a tapped item that is not a FloorInfo reaches subscribers as
            // null.
            list.ItemTapped += (s, e) => FloorSelected?.Invoke(this, e.Item as FloorInfo);
            Content = list;
        }
    }
}
