/*
 * Page listing the choices of an enumerated layer field in sort order, with the current choice
 * preselected. Tapping the current choice raises ItemDeselected, and tapping any other choice
 * raises ItemSelected with that value.
 */
using System;
using System.Linq;
using FM.Service;
using Xamarin.Forms;

namespace FM.Common.Views
{
    public class EditLayerFieldEnumPage : ContentPage
    {
        public event EventHandler<LayerFieldValueMobile> ItemSelected;
        public event EventHandler ItemDeselected;

        public EditLayerFieldEnumPage(LayerFieldMobile layerField, int selectedValueMasterID)
        {
            Title = layerField.Name;

            var values = layerField.LayerFieldValues.OrderBy(x => x.SortOrder).ToList();
            var list = new ListView { ItemsSource = values, ItemTemplate = new DataTemplate(typeof(TextCell)) };
            list.ItemTemplate.SetBinding(TextCell.TextProperty, new Binding(nameof(LayerFieldValueMobile.Value)));
            list.ItemTemplate.SetBinding(TextCell.DetailProperty, new Binding(nameof(LayerFieldValueMobile.Description)));
            // If no value matches selectedValueMasterID, nothing is selected; if several do, the
            // first in sort order is selected.
            list.SelectedItem = values.FirstOrDefault(x => x.MasterID == selectedValueMasterID);
            list.ItemTapped += (sender, e) =>
            {
                var value = (LayerFieldValueMobile)e.Item;
                if (value.MasterID == selectedValueMasterID)
                    ItemDeselected?.Invoke(this, EventArgs.Empty);
                else
                    ItemSelected?.Invoke(this, value);
            };

            Content = list;
        }
    }
}
