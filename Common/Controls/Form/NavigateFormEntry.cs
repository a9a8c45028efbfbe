/*
 * Shows a form row as an ImageCell with label, label color, detail value and image. It can be
 * built from a fixed label and value, or bound to a view model property like the other entries.
 * ImageCell derives from TextCell, so TextCell's text, color and detail properties apply to it as
 * well as the image source.
 */
using Xamarin.Forms;
using Common.Extensions;

namespace Common.Controls.Form
{
    public class NavigateFormEntry : FormEntry<string>
    {
        public enum CellOrientation
        {
            Vertical,
            Horizontal
        }

        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(NavigateFormEntry), null);
        public static readonly BindableProperty ImageTintColorProperty = BindableProperty.Create(nameof(ImageTintColor), typeof(Color), typeof(NavigateFormEntry), Color.Default);
        /// <summary>
        /// Rows default to an arrow accessory.
        /// </summary>
        public static readonly BindableProperty CellAccessoryProperty = BindableProperty.Create(nameof(CellAccessory), typeof(AccessoryType), typeof(NavigateFormEntry), AccessoryType.Arrow);

        public NavigateFormEntry()
        {
        }

        /// <summary>
        /// Sets Label and Value directly instead of binding them to a view model.
        /// </summary>
        public NavigateFormEntry(string label, string value = null)
        {
            Label = label;
            Value = value;
        }

        /// <summary>
        /// The number is converted with ToString() in the current culture; for example 5 becomes
        /// "5".
        /// </summary>
        public NavigateFormEntry(string label, int value) : this(label, value.ToString())
        {
        }

        /// <summary>
        /// Unlike the text, integer and label entries, the value property name is optional here and
        /// an enabled property name can be passed on.
        /// </summary>
        public NavigateFormEntry(object viewModel, string valuePropertyName = null, string visiblePropertyName = null, string enabledPropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName, enabledPropertyName)
        {
        }

        public CellOrientation Orientation { get; set; }

        public byte[] ImageBytes { get; set; }

        public string Image
        {
            get => (string)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public Color ImageTintColor
        {
            get => (Color)GetValue(ImageTintColorProperty);
            set => SetValue(ImageTintColorProperty, value);
        }

        public AccessoryType CellAccessory
        {
            get => (AccessoryType)GetValue(CellAccessoryProperty);
            set => SetValue(CellAccessoryProperty, value);
        }

        protected override Cell CreateCell()
        {
            var cell = new ImageCell();
            cell.SetBinding(TextCell.TextProperty, nameof(Label));
            cell.SetBinding(TextCell.TextColorProperty, nameof(LabelColor));
            cell.SetBinding(TextCell.DetailProperty, nameof(Value));
            cell.SetBinding(ImageCell.ImageSourceProperty, nameof(Image));
            return cell;
        }
    }
}
