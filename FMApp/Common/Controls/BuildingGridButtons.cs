/*
 * A 2×2 grid of tappable tiles, each showing a count above a localized title. Row 0 holds work
 * orders and tickets; row 1 holds overdue and assets. The count labels are exposed as string
 * properties, and tapping a tile raises its event. The work-order and overdue tiles bind their
 * visibility to HasPMAccess on the binding context.
 */
using System;
using Common.Utilities;
using Xamarin.Forms;

namespace FMApp.Common.Controls
{
    public class BuildingGridButtons : Grid
    {
        public event EventHandler WorkOrderCommand;
        public event EventHandler TicketCommand;
        public event EventHandler OverdueCommand;
        public event EventHandler AssetCommand;

        readonly Label WorkOrders;
        readonly Label Tickets;
        readonly Label Overdue;
        readonly Label Assets;

        public BuildingGridButtons()
        {
            Padding = 10;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            WorkOrders = AddTile(0, 0, L.T("Work orders"), () => WorkOrderCommand, "HasPMAccess");
            Tickets = AddTile(0, 1, L.T("Tickets"), () => TicketCommand, null);
            Overdue = AddTile(1, 0, L.T("Overdue"), () => OverdueCommand, "HasPMAccess");
            Assets = AddTile(1, 1, L.T("Assets"), () => AssetCommand, null);
        }

        /// <summary>
        /// Each property reads and writes the count label returned by AddTile, which starts as "-".
        /// </summary>
        public string AmountOfWorkOrders { get => WorkOrders.Text; set => WorkOrders.Text = value; }
        public string AmountOfTickets { get => Tickets.Text; set => Tickets.Text = value; }
        public string AmountOfOverdue { get => Overdue.Text; set => Overdue.Text = value; }
        public string AmountOfAssets { get => Assets.Text; set => Assets.Text = value; }

        /// <summary>
        /// The handler is passed as a Func that reads the event when a tap happens, so subscribers
        /// added after construction are reached. Passing the event itself would capture its
        /// delegate at construction, when it is still null. Children.Add takes the column before
        /// the row.
        /// </summary>
        Label AddTile(int row, int column, string title, Func<EventHandler> clicked, string visibleBinding)
        {
            var amount = new Label { Text = "-", FontSize = 24, TextColor = CalbedexUtil.CalbedexGreenColor, HorizontalOptions = LayoutOptions.Center };
            var tile = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 6,
                Spacing = 0,
                Children = { amount, new Label { Text = title, FontSize = 12, HorizontalOptions = LayoutOptions.Center } }
            };
            if (visibleBinding != null)
                tile.SetBinding(IsVisibleProperty, visibleBinding);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => clicked()?.Invoke(this, EventArgs.Empty);
            tile.GestureRecognizers.Add(tap);
            Children.Add(tile, column, row);
            return amount;
        }
    }
}
