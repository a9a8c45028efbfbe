/*
 * Button subclass adding bindable properties for a floating action button: an image source, a
 * size, a normal color and a ripple color. This class only stores these values. The defaults are
 * no image, Normal size, and Color.Default for both colors.
 */
using Xamarin.Forms;

namespace Common.Controls.FAB
{
    public class FloatingActionButton : Button
    {
        /// <summary>
        /// Null by default, meaning no image is set.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(FloatingActionButton), null);
        /// <summary>
        /// Normal unless set to Mini.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(FabSize), typeof(FloatingActionButton), FabSize.Normal);
        public static readonly BindableProperty NormalColorProperty = BindableProperty.Create(nameof(NormalColor), typeof(Color), typeof(FloatingActionButton), Color.Default);
        public static readonly BindableProperty RippleColorProperty = BindableProperty.Create(nameof(RippleColor), typeof(Color), typeof(FloatingActionButton), Color.Default);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public FabSize Size
        {
            get => (FabSize)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public Color NormalColor
        {
            get => (Color)GetValue(NormalColorProperty);
            set => SetValue(NormalColorProperty, value);
        }

        public Color RippleColor
        {
            get => (Color)GetValue(RippleColorProperty);
            set => SetValue(RippleColorProperty, value);
        }
    }
}
