/*
 * A gesture-aware stack layout shows one filter as a row with three labels: its name, its value
 * and an optional sub-value. All three bindable properties share one static change callback, so a
 * change to any of them rewrites all three labels from the current values. The sub-value label is
 * hidden whenever its text is blank.
 */
using System;
using MR.Gestures;
using Xamarin.Forms;

namespace FMApp.Common.Controls
{
  public partial class AssetFilterRow : MR.Gestures.StackLayout
  {
    public static readonly BindableProperty FilterValueProperty = BindableProperty.Create("FilterValue", typeof(string), typeof(AssetFilterRow), "", BindingMode.TwoWay, null, propertyChanged: PropertyChanged);

    public static readonly BindableProperty FilterSubValueProperty = BindableProperty.Create("FilterSubValue", typeof(string), typeof(AssetFilterRow), "", BindingMode.TwoWay, null, propertyChanged: PropertyChanged);

    public static readonly BindableProperty FilterNameProperty = BindableProperty.Create("FilterName", typeof(string), typeof(AssetFilterRow), "", BindingMode.TwoWay, null, propertyChanged: PropertyChanged);

    public string FilterName
    {
      get
      {
        return (string)GetValue(FilterNameProperty);
      }

      set
      {
        // The ordinal check skips SetValue when the text is unchanged, so no label refresh
        // happens; bindings call SetValue directly and do not pass through this check.
        if (String.Equals(FilterName, value, StringComparison.Ordinal))
          return;

        this.SetValue(FilterNameProperty, value);
        this.OnPropertyChanged(nameof(FilterName));
      }

    }

    public string FilterValue
    {
      get
      {
        return (string)GetValue(FilterValueProperty);
      }

      set
      {
        if (String.Equals(FilterValue, value, StringComparison.Ordinal))
          return;

        this.SetValue(FilterValueProperty, value);
        this.OnPropertyChanged(nameof(FilterValue));
      }

    }

    public string FilterSubValue
    {
      get
      {
        return (string)GetValue(FilterSubValueProperty);
      }

      set
      {
        if (String.Equals(FilterSubValue, value, StringComparison.Ordinal))
          return;

        this.SetValue(FilterSubValueProperty, value);
        this.OnPropertyChanged(nameof(FilterSubValue));
      }
    }

    static void PropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
      ((AssetFilterRow)bindable)?.UpdateLabels();
    }

    void UpdateLabels()
    {
      // The colon is always appended, so an empty name shows as ":" alone.
      this.NameLabel.Text = this.FilterName + ":";
      this.ValueLabel.Text = this.FilterValue;
      this.SubValueLabel.Text = this.FilterSubValue;

      // A sub-value of null, "" or "  " hides the label, while "x" shows it.
      this.SubValueLabel.IsVisible = !String.IsNullOrWhiteSpace(this.FilterSubValue);
    }

    public AssetFilterRow()
    {
      // This call creates the labels that UpdateLabels writes to.
      InitializeComponent();
    }
  }
}
