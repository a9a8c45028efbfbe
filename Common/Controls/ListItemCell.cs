/*
 * Carries the display state of a list row as bindable properties. These cover an icon and its
 * tint, a label with font attributes, separate horizontal and vertical detail texts, an accessory
 * type and a flag for a more button. The cell builds no views of its own. MoreButtonClicked is
 * raised only through the public InvokeMoreButtonClicked, so whatever draws the more button must
 * call that method when it is pressed.
 */
using System;
using Xamarin.Forms;
using Common.Extensions;

namespace Common.Controls
{
    public class ListItemCell : Cell
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(ListItemCell), null);
        public static readonly BindableProperty IconTintProperty = BindableProperty.Create(nameof(IconTint), typeof(Color), typeof(ListItemCell), Color.Default);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(ListItemCell), null);
        /// <summary>
        /// Defaults to plain text with no bold or italic.
        /// </summary>
        public static readonly BindableProperty FontAttributeProperty = BindableProperty.Create(nameof(FontAttribute), typeof(FontAttributes), typeof(ListItemCell), FontAttributes.None);
        public static readonly BindableProperty HorizontalDetailProperty = BindableProperty.Create(nameof(HorizontalDetail), typeof(string), typeof(ListItemCell), null);
        public static readonly BindableProperty VerticalDetailProperty = BindableProperty.Create(nameof(VerticalDetail), typeof(string), typeof(ListItemCell), null);
        /// <summary>
        /// Defaults to no accessory.
        /// </summary>
        public static readonly BindableProperty AccessoryProperty = BindableProperty.Create(nameof(Accessory), typeof(AccessoryType), typeof(ListItemCell), AccessoryType.None);
        /// <summary>
        /// Defaults to hiding the more button.
        /// </summary>
        public static readonly BindableProperty ShowMoreButtonProperty = BindableProperty.Create(nameof(ShowMoreButton), typeof(bool), typeof(ListItemCell), false);

        public event EventHandler MoreButtonClicked;

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color IconTint
        {
            get => (Color)GetValue(IconTintProperty);
            set => SetValue(IconTintProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public FontAttributes FontAttribute
        {
            get => (FontAttributes)GetValue(FontAttributeProperty);
            set => SetValue(FontAttributeProperty, value);
        }

        public string HorizontalDetail
        {
            get => (string)GetValue(HorizontalDetailProperty);
            set => SetValue(HorizontalDetailProperty, value);
        }

        public string VerticalDetail
        {
            get => (string)GetValue(VerticalDetailProperty);
            set => SetValue(VerticalDetailProperty, value);
        }

        public AccessoryType Accessory
        {
            get => (AccessoryType)GetValue(AccessoryProperty);
            set => SetValue(AccessoryProperty, value);
        }

        public bool ShowMoreButton
        {
            get => (bool)GetValue(ShowMoreButtonProperty);
            set => SetValue(ShowMoreButtonProperty, value);
        }

        public void InvokeMoreButtonClicked()
        {
            // Sends the cell as sender with empty arguments; with no handler attached nothing
            // happens.
            MoreButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
