/*
 * A TextCell carrying extra bindable display state: a description, an icon with a tint, flags for
 * showing drawing, location, drop-down and status markers, and an offline status icon with a busy
 * flag. The properties only store values here, defaulting to null, false or Color.Default, and
 * none of them changes another. InvokeMoreButtonClicked is the only method and raises
 * MoreButtonClicked.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls.Cells
{
    public class FileStoreCell : TextCell
    {
        /// <summary>
        /// Every property below is a plain wrapper over its BindableProperty, so bindings and
        /// direct sets share one value.
        /// </summary>
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(FileStoreCell), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(FileStoreCell), null);
        public static readonly BindableProperty IconTintColorProperty = BindableProperty.Create(nameof(IconTintColor), typeof(Color), typeof(FileStoreCell), Color.Default);
        public static readonly BindableProperty ShowDrawingProperty = BindableProperty.Create(nameof(ShowDrawing), typeof(bool), typeof(FileStoreCell), false);
        public static readonly BindableProperty ShowLocationProperty = BindableProperty.Create(nameof(ShowLocation), typeof(bool), typeof(FileStoreCell), false);
        public static readonly BindableProperty ShowDropDownProperty = BindableProperty.Create(nameof(ShowDropDown), typeof(bool), typeof(FileStoreCell), false);
        public static readonly BindableProperty ShowStatusIconProperty = BindableProperty.Create(nameof(ShowStatusIcon), typeof(bool), typeof(FileStoreCell), false);
        public static readonly BindableProperty OfflineStatusIconProperty = BindableProperty.Create(nameof(OfflineStatusIcon), typeof(string), typeof(FileStoreCell), null);
        public static readonly BindableProperty OfflineIsBusyProperty = BindableProperty.Create(nameof(OfflineIsBusy), typeof(bool), typeof(FileStoreCell), false);

        public event EventHandler MoreButtonClicked;

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color IconTintColor
        {
            get => (Color)GetValue(IconTintColorProperty);
            set => SetValue(IconTintColorProperty, value);
        }

        public bool ShowDrawing
        {
            get => (bool)GetValue(ShowDrawingProperty);
            set => SetValue(ShowDrawingProperty, value);
        }

        public bool ShowLocation
        {
            get => (bool)GetValue(ShowLocationProperty);
            set => SetValue(ShowLocationProperty, value);
        }

        public bool ShowDropDown
        {
            get => (bool)GetValue(ShowDropDownProperty);
            set => SetValue(ShowDropDownProperty, value);
        }

        public bool ShowStatusIcon
        {
            get => (bool)GetValue(ShowStatusIconProperty);
            set => SetValue(ShowStatusIconProperty, value);
        }

        public string OfflineStatusIcon
        {
            get => (string)GetValue(OfflineStatusIconProperty);
            set => SetValue(OfflineStatusIconProperty, value);
        }

        public bool OfflineIsBusy
        {
            get => (bool)GetValue(OfflineIsBusyProperty);
            set => SetValue(OfflineIsBusyProperty, value);
        }

        public void InvokeMoreButtonClicked(object item)
        {
            // The item, not the cell, is passed as sender, so handlers must cast sender to the
            // item type.
            MoreButtonClicked?.Invoke(item, EventArgs.Empty);
        }
    }
}
