/*
 * A white callout panel with a tappable title and optional icon, a subtitle, a list of items, a
 * row of image buttons and an optional primary button. Callers fill it through its properties, Add
 * and Items. They then call ComputeSize with the screen size and an anchor point, which sizes the
 * panel and places it beside that point inside FrameMargin. ItemSelected reports tapped list
 * items, and Close hides the panel and detaches the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    public class DrawingCallout : ContentView
    {
        /// <summary>
        /// The list counts at most four rows of ItemHeight, and SpotOffset is the gap between the
        /// anchor and the panel.
        /// </summary>
        const int ItemHeight = 44, HeaderHeight = 60, ControlsHeight = 50, MaxWidth = 400, SpotOffset = 20;

        readonly Label title = new Label { FontAttributes = FontAttributes.Bold };
        readonly Label subtitle = new Label();
        readonly ImageButton titleIcon = new ImageButton();
        readonly ListView list = new ListView();
        readonly StackLayout buttons = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly Button primary = new Button();
        readonly TapGestureRecognizer titleTap = new TapGestureRecognizer();
        List<DrawingCalloutItem> items = new List<DrawingCalloutItem>();
        string titleText;
        /// <summary>
        /// The last anchor passed to ComputeSize; it starts at 0, 0.
        /// </summary>
        int anchorX, anchorY;

        public Thickness FrameMargin = new Thickness(10);

        public DrawingCallout()
        {
            list.ItemTemplate = new DataTemplate(typeof(TextCell));
            list.ItemTemplate.SetBinding(TextCell.TextProperty, new Binding(nameof(DrawingCalloutItem.Text)));
            list.ItemTemplate.SetBinding(TextCell.DetailProperty, new Binding(nameof(DrawingCalloutItem.Detail)));
            list.ItemTapped += (sender, e) => ItemSelected?.Invoke(this, (DrawingCalloutItem)e.Item);
            title.GestureRecognizers.Add(titleTap);
            titleIcon.IsVisible = false;
            primary.IsVisible = false;

            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Children = { new StackLayout { Orientation = StackOrientation.Horizontal, Children = { title, titleIcon } }, subtitle, list, buttons, primary }
            };
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
        }

        public event EventHandler<DrawingCalloutItem> ItemSelected;

        public bool UsePhantomLabel { get; set; }

        public string TitleText
        {
            get => titleText;
            set
            {
                titleText = value;
                // The placeholder shows only when UsePhantomLabel was set before a null title;
                // TitleText still returns null.
                title.Text = value ?? (UsePhantomLabel ? Utilities.L.T("Loading...") : null);
            }
        }

        public string SubtitleText
        {
            get => subtitle.Text;
            set => subtitle.Text = value;
        }

        public string TitleIcon
        {
            // Null unless the source is a file image.
            get => (titleIcon.Source as FileImageSource)?.File;
            set
            {
                titleIcon.Source = value;
                // Visible only with ShowInfoButton and a non-empty name.
                titleIcon.IsVisible = ShowInfoButton && !string.IsNullOrEmpty(value);
            }
        }

        public ICommand TitleCommand
        {
            get => titleTap.Command;
            set => titleTap.Command = value;
        }

        public ICommand TitleIconCommand
        {
            get => titleIcon.Command;
            set => titleIcon.Command = value;
        }

        bool showInfoButton = true;
        public bool ShowInfoButton
        {
            get => showInfoButton;
            set
            {
                showInfoButton = value;
                titleIcon.IsVisible = value && TitleIcon != null;
            }
        }

        public bool ShowPrimaryButton
        {
            get => primary.IsVisible;
            set => primary.IsVisible = value;
        }

        public string PrimaryButtonText
        {
            get => primary.Text;
            set => primary.Text = value;
        }

        public string PrimaryButtonIcon
        {
            get => (primary.ImageSource as FileImageSource)?.File;
            set => primary.ImageSource = string.IsNullOrEmpty(value) ? null : value;
        }

        public ICommand PrimaryButtonCommand
        {
            get => primary.Command;
            set => primary.Command = value;
        }

        public List<DrawingCalloutItem> Items
        {
            get => items;
            set
            {
                items = value ?? new List<DrawingCalloutItem>();
                // A plain List does not notify the ListView, so changes made in place stay unseen
                // until Items is set again. Null becomes an empty list, which keeps items.Count
                // valid in ComputeSize.
                list.ItemsSource = items;
            }
        }

        /// <summary>
        /// ComputeSize does not read this; callers pass it as hasControls.
        /// </summary>
        public bool HasControls => buttons.Children.Any() || ShowPrimaryButton;

        public void Add(DrawingCalloutButton button)
        {
            // The command wraps Click, so a null Click makes the button do nothing.
            buttons.Children.Add(new ImageButton { Source = button.Image, AutomationId = button.AutomationID, Command = new Command(() => button.Click?.Invoke()) });
        }

        public void ComputeSize(int width, int height, int? x, int? y = null, bool hasControls = false)
        {
            // Both coordinates are needed to move the anchor; otherwise the previous one is
            // reused.
            if (x != null && y != null)
            {
                anchorX = x.Value;
                anchorY = y.Value;
            }

            WidthRequest = Math.Max(0, Math.Min(MaxWidth, width - FrameMargin.HorizontalThickness));
            // Example: a 1000 × 800 screen, FrameMargin 10, three items and controls give a width
            // of min(400, 980) = 400 and a height of 60 + 3 × 44 + 50 = 242.
            HeightRequest = HeaderHeight + Math.Min(items.Count, 4) * ItemHeight + (hasControls ? ControlsHeight : 0);
            // Centres the panel on the anchor, clamped to the margins: anchor x 500 gives min(300,
            // 590) = 300, then max(10, 300) = 300.
            TranslationX = Math.Max(FrameMargin.Left, Math.Min(anchorX - WidthRequest / 2, width - WidthRequest - FrameMargin.Right));
            // An anchor in the top half puts the panel below it, otherwise above it: anchor y 200
            // gives min(220, 548) = 220, and anchor y 600 gives max(10, 338) = 338.
            TranslationY = anchorY < height / 2
                ? Math.Min(anchorY + SpotOffset, height - HeightRequest - FrameMargin.Bottom)
                : Math.Max(FrameMargin.Top, anchorY - SpotOffset - HeightRequest);
        }

        public void Close()
        {
            IsVisible = false;
            // Items keeps the list, so setting Items again reattaches it.
            list.ItemsSource = null;
        }
    }
}
