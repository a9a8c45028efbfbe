/*
 * List cell that shows a work order or help-desk ticket as a coloured side bar next to four lines
 * of text. Callers set or bind the bindable properties. Every property change reruns
 * OnPropertyChanged, which recomputes the bar colour and all label texts from the current values.
 * ObjectType decides which fields fill the third line.
 */
using Common.Utilities;
using FM.Service;
using Xamarin.Forms;

namespace FM.Controls
{
    public class PMWorkOrderCell : ViewCell
    {
        /// <summary>
        /// All text properties default to null and the colour to Transparent, so an unbound cell
        /// shows an invisible bar and empty labels.
        /// </summary>
        public static readonly BindableProperty WorkOrderColorProperty = BindableProperty.Create(nameof(WorkOrderColor), typeof(Color), typeof(PMWorkOrderCell), Color.Transparent);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PMWorkOrderCell), null);
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(string), typeof(PMWorkOrderCell), null);
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(string), typeof(PMWorkOrderCell), null);
        public static readonly BindableProperty ResponsibleUserProperty = BindableProperty.Create(nameof(ResponsibleUser), typeof(string), typeof(PMWorkOrderCell), null);
        public static readonly BindableProperty ResponsibleCompanyProperty = BindableProperty.Create(nameof(ResponsibleCompany), typeof(string), typeof(PMWorkOrderCell), null);
        public static readonly BindableProperty PlacementProperty = BindableProperty.Create(nameof(Placement), typeof(string), typeof(PMWorkOrderCell), null);
        public static readonly BindableProperty PlacementPrecisionProperty = BindableProperty.Create(nameof(PlacementPrecision), typeof(string), typeof(PMWorkOrderCell), null);
        public static readonly BindableProperty HelpDeskDescriptionProperty = BindableProperty.Create(nameof(HelpDeskDescription), typeof(string), typeof(PMWorkOrderCell), null);
        public static readonly BindableProperty HelpDeskReporterProperty = BindableProperty.Create(nameof(HelpDeskReporter), typeof(string), typeof(PMWorkOrderCell), null);
        /// <summary>
        /// ObjectType defaults to Unknown, which OnPropertyChanged treats as a work order rather
        /// than a ticket.
        /// </summary>
        public static readonly BindableProperty ObjectTypeProperty = BindableProperty.Create(nameof(ObjectType), typeof(CalbedexFmObjectTypeEnum), typeof(PMWorkOrderCell), CalbedexFmObjectTypeEnum.Unknown);

        public Color WorkOrderColor { get => (Color)GetValue(WorkOrderColorProperty); set => SetValue(WorkOrderColorProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Date { get => (string)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public string Status { get => (string)GetValue(StatusProperty); set => SetValue(StatusProperty, value); }
        public string ResponsibleUser { get => (string)GetValue(ResponsibleUserProperty); set => SetValue(ResponsibleUserProperty, value); }
        public string ResponsibleCompany { get => (string)GetValue(ResponsibleCompanyProperty); set => SetValue(ResponsibleCompanyProperty, value); }
        public string Placement { get => (string)GetValue(PlacementProperty); set => SetValue(PlacementProperty, value); }
        public string PlacementPrecision { get => (string)GetValue(PlacementPrecisionProperty); set => SetValue(PlacementPrecisionProperty, value); }
        public string HelpDeskDescription { get => (string)GetValue(HelpDeskDescriptionProperty); set => SetValue(HelpDeskDescriptionProperty, value); }
        public string HelpDeskReporter { get => (string)GetValue(HelpDeskReporterProperty); set => SetValue(HelpDeskReporterProperty, value); }
        public CalbedexFmObjectTypeEnum ObjectType { get => (CalbedexFmObjectTypeEnum)GetValue(ObjectTypeProperty); set => SetValue(ObjectTypeProperty, value); }

        /// <summary>
        /// Bar with a fixed width of 6 that takes WorkOrderColor; the labels below are filled only
        /// by OnPropertyChanged.
        /// </summary>
        readonly BoxView color = new BoxView { WidthRequest = 6 };
        readonly Label title = new Label { FontAttributes = FontAttributes.Bold, TextColor = CalbedexUtil.CardTitleColor };
        readonly Label dateAndStatus = new Label { FontSize = CalbedexUtil.CardKeySize, TextColor = CalbedexUtil.CardKeyColor };
        readonly Label responsible = new Label { FontSize = CalbedexUtil.CardKeySize, TextColor = CalbedexUtil.CardValueColor };
        readonly Label placement = new Label { FontSize = CalbedexUtil.CardKeySize, TextColor = CalbedexUtil.CardValueColor };

        public PMWorkOrderCell()
        {
            // Padding is 0 left, 4 top, 8 right and 4 bottom, so the colour bar touches the cell's
            // left edge.
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 4, 8, 4),
                Children = { color, new StackLayout { Spacing = 2, Children = { title, dateAndStatus, responsible, placement } } }
            };
        }

        /// <summary>
        /// Runs on any property change, including those of the base cell, and rebuilds every label
        /// each time rather than only the one that changed. The labels therefore stay consistent
        /// whatever order the bindings arrive in.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Help-desk entries and mobile tickets both count as tickets.
            var ticket = ObjectType == CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry || ObjectType == CalbedexFmObjectTypeEnum.TicketMobile;
            color.Color = WorkOrderColor;
            title.Text = Title;
            dateAndStatus.Text = Join(" - ", Date, Status);
            // Tickets show reporter and description joined by " - "; all other types show user and
            // company joined by ", ".
            responsible.Text = ticket ? Join(" - ", HelpDeskReporter, HelpDeskDescription) : Join(", ", ResponsibleUser, ResponsibleCompany);
            // The precision is appended in parentheses only when it is non-empty: Placement "Room
            // 12" with precision "Approx." becomes "Room 12 (Approx.)".
            placement.Text = string.IsNullOrEmpty(PlacementPrecision) ? Placement : Placement + " (" + PlacementPrecision + ")";
        }

        /// <summary>
        /// Joins two strings and skips an empty side. With the dash separator, ("A", "B") gives "A
        /// - B", (null, "B") gives "B" and ("A", "") gives "A"; when both are empty, the second is
        /// returned unchanged.
        /// </summary>
        static string Join(string separator, string first, string second)
        {
            return string.IsNullOrEmpty(first) ? second : string.IsNullOrEmpty(second) ? first : first + separator + second;
        }
    }
}
