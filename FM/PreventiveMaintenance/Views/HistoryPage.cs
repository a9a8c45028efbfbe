/*
 * Shows the work orders recorded against a scanned QR object and opens the report for one when it
 * is tapped. The constructor builds the list and a status label, then starts Load without awaiting
 * it. The page therefore appears with the loading text and fills in once the reply arrives.
 */
using System;
using Common.Extensions;
using Common.Utilities;
using FM.Common.Models;
using FM.Service;
using FMApp.PreventiveMaintenance.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using Xamarin.Forms;

namespace FM.PreventiveMaintenance.Views
{
    public class HistoryPage : ContentPage
    {
        readonly ListView list;
        readonly Label status;

        public HistoryPage(QRObject qrObject)
        {
            Title = L.T("History");
            list = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
            list.ItemTemplate.SetBinding(TextCell.TextProperty, new Binding(nameof(WorkOrderListItem.Title)));
            list.ItemTemplate.SetBinding(TextCell.DetailProperty, new Binding(nameof(WorkOrderListItem.Status)));
            // Items are the WorkOrderListItem objects returned by the history call, so this cast
            // matches what Load puts in ItemsSource.
            list.ItemTapped += (sender, e) => Navigation.PushAsyncFixed(new PMReportPage(new PMReportViewModel((WorkOrderListItem)e.Item)));
            status = new Label { Text = L.T("Loading") + " ...", HorizontalTextAlignment = TextAlignment.Center };
            Content = new StackLayout { Children = { status, list } };
            Load(qrObject);
        }

        async void Load(QRObject qrObject)
        {
            try
            {
                var items = await WS.S.GetWorkOrderHistoryAsync(qrObject.MasterID, qrObject.ObjectType);
                list.ItemsSource = items;
                status.Text = items.Count == 0 ? L.T("No work orders") : "";
                // The label stays visible only when the list is empty.
                status.IsVisible = items.Count == 0;
            }
            catch (Exception)
            {
                // On any failure the list is left unset and the label, still visible, shows this
                // text.
                status.Text = L.T("The history could not be loaded");
            }
        }
    }
}
