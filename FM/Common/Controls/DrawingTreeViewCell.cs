/*
 * Adds two bindable properties, Detail text and an Accessory value, to a tree view cell; both bind
 * two-way by default. Each setter returns early when the value is unchanged, and otherwise stores
 * it and raises a change notice under the property's name. NativeCell is a public slot typed as
 * object.
 */
using Xamarin.Forms;

namespace FM.Common.Controls
{
	public class DrawingTreeViewCell : global::Common.Controls.Tree.TreeViewCell
	{
		public static readonly BindableProperty DetailProperty =
			BindableProperty.Create("Detail", typeof(string), typeof(DrawingTreeViewCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty AccessoryProperty =
			BindableProperty.Create("Accessory", typeof(global::Common.Extensions.AccessoryType),
				typeof(DrawingTreeViewCell), null, BindingMode.TwoWay);

		public object NativeCell;

		public string Detail
		{
			get { return (string)GetValue(DetailProperty); }
			set
			{
				// Uses string.Equals so two nulls, or two equal strings, count as no change and
				// raise no second notice.
				if (string.Equals(Detail, value))
					return;

				SetValue(DetailProperty, value);
				OnPropertyChanged("Detail");
			}
		}

		public global::Common.Extensions.AccessoryType Accessory
		{
			get { return (global::Common.Extensions.AccessoryType)GetValue(AccessoryProperty); }
			set
			{
				if (Accessory == value)
					return;

				SetValue(AccessoryProperty, value);
				OnPropertyChanged("Accessory");
			}
		}
	}
}
