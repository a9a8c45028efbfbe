/*
 * Builds a two-button counter view: the add button is a rounded LinearLayout filled with a colour,
 * and the subtract button is a grey-tinted ImageView. The current value sits in a TextView that
 * callers set directly. The constructor first works out plain and darker pressed colours, then
 * inflates the layout and styles both buttons with them, and only then hooks raw touch events.
 * Each touch handler darkens its button on Down and gives haptic feedback. On Up it invokes the
 * matching public callback and then restores the colour, while Cancel restores the colour without
 * invoking anything. Dispose unhooks both touch handlers.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.Content;
using Android.Graphics.Drawables;
using Common.Droid.Utilities;
using Common.DependencyServices;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.Controls
{
    public sealed class Counter_Android : RelativeLayout
    {
        public LinearLayout AddCountButton { get; set; }
        public ImageView SubtractCountButton { get; set; }
        public TextView ValueTextView { get; set; }

        /// <summary>
        /// The owner assigns these callbacks. Both are null-checked when invoked, so an unassigned
        /// callback just means the click does nothing.
        /// </summary>
        public Action OnSubtractButtonClick;
        public Action OnAddButtonClick;

        private Android.Graphics.Color AddButtonUntintedBackgroundColor;
        private Android.Graphics.Color AddButtonTintedBackgroundColor;
        /// <summary>
        /// Kept so the touch handler recolours the same background instance that SetupUI attached
        /// to the add button.
        /// </summary>
        private GradientDrawable AddbuttonBackgroundDrawable;

        private Android.Graphics.Color SubtractButtonUntintedBackgroundColor;
        private Android.Graphics.Color SubtractButtonTintedBackgroundColor;

        public Counter_Android(Context context, Android.Graphics.Color buttonTintColor, int addCountDrawable) : base(context)
        {
            // Must run first, because SetupUI reads the untinted colours to fill the add
            // background and tint the subtract icon.
            GenerateButtonColors(buttonTintColor);
            SetupUI(addCountDrawable);
            SetupTouchEvents();
        }

        private void SetupUI(int addCountDrawable)
        {
            // Inflates into this view itself, so the FindViewById calls below search the freshly
            // inflated children.
            Inflate(Context, Resource.Layout.Counter, this);

            AddCountButton = FindViewById<LinearLayout>(Resource.Id.addCountButton);
            SubtractCountButton = FindViewById<ImageView>(Resource.Id.subtractCountButton);
            ValueTextView = FindViewById<TextView>(Resource.Id.counterDisplayValue);

            //Setup Add Button Image and BackgroundColor

            var buttonImage = FindViewById<ImageView>(Resource.Id.addCountImage);
            Drawable addIcon = ContextCompat.GetDrawable(Context, addCountDrawable);
            // The add icon is tinted white so it shows against the coloured background built
            // below.
            ImageViewUtilities.SetTintColor(addIcon, Xamarin.Forms.Color.White);
            buttonImage?.SetImageDrawable(addIcon);

            GradientDrawable shape = new GradientDrawable();
            shape.SetShape(ShapeType.Rectangle);
            shape.SetColor(AddButtonUntintedBackgroundColor);
            // The corner radius is 19 multiplied by the factor from Utils.GetDpSize.
            shape.SetCornerRadius(19 * Utils.GetDpSize());
            AddCountButton.SetBackground(shape);
            AddbuttonBackgroundDrawable = shape;

            //Setup SubtractButton
            SubtractCountButton.SetImageResource(Resource.Drawable.MinusSelected);
            Drawable subtractIcon = SubtractCountButton.Drawable;
            // With no drawable there is nothing to tint, so setup stops here. The touch handler
            // null-checks the drawable again for the same reason.
            if (subtractIcon == null)
            {
                return;
            }

            ImageViewUtilities.SetTintColor(subtractIcon, SubtractButtonUntintedBackgroundColor.ToColor());
        }

        private void GenerateButtonColors(Android.Graphics.Color buttonTintColor)
        {
            AddButtonUntintedBackgroundColor = buttonTintColor;
            var xamarinColor = AddButtonUntintedBackgroundColor.ToColor();
            // The pressed shade keeps hue and saturation and cuts luminosity by 20 percent. For
            // example, a luminosity of 0.5 becomes 0.4.
            AddButtonTintedBackgroundColor = xamarinColor.WithLuminosity(xamarinColor.Luminosity * .8).ToAndroid();

            // The subtract button always uses this fixed grey, whatever tint is passed in. Its
            // luminosity of about 0.70 gives a pressed shade of about 0.56.
            SubtractButtonUntintedBackgroundColor = new Android.Graphics.Color(179, 179, 179);
            var xamarinSubtractColor = SubtractButtonUntintedBackgroundColor.ToColor();
            SubtractButtonTintedBackgroundColor = xamarinSubtractColor.WithLuminosity(xamarinSubtractColor.Luminosity * .8).ToAndroid();
        }

        private void SetupTouchEvents()
        {
            AddCountButton.Touch += AddCountButtonOnTouch;
            SubtractCountButton.Touch += SubtractCountButtonOnTouch;
        }

        private void AddCountButtonOnTouch(object sender, View.TouchEventArgs e)
        {
            // A null event gives a null action, which matches no case, so the touch is ignored.
            switch (e.Event?.Action)
            {
                case MotionEventActions.Down:          
                    AddbuttonBackgroundDrawable.SetColor(AddButtonTintedBackgroundColor);
                    AppUtils.PerformHapticFeedback();
                    break;
                case MotionEventActions.Up:
                    // The callback runs before the colour is restored, so the button still shows
                    // its pressed shade while the owner handles the click.
                    OnAddButtonClick?.Invoke();
                    AddbuttonBackgroundDrawable.SetColor(AddButtonUntintedBackgroundColor);
                    break;
                // Cancel only resets the colour, so an interrupted gesture reports no click.
                case MotionEventActions.Cancel:
                    AddbuttonBackgroundDrawable.SetColor(AddButtonUntintedBackgroundColor);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the add handler, but it changes the subtract icon's tint rather than a
        /// background, null-checking the drawable in every case.
        /// </summary>
        private void SubtractCountButtonOnTouch(object sender, View.TouchEventArgs e)
        {
            switch (e.Event?.Action)
            {
                case MotionEventActions.Down:
                    Drawable drawable = SubtractCountButton.Drawable;
                    if (drawable != null)
                    {
                        ImageViewUtilities.SetTintColor(drawable, SubtractButtonTintedBackgroundColor.ToColor());
                    }
                    AppUtils.PerformHapticFeedback();
                    break;
                case MotionEventActions.Up:
                    OnSubtractButtonClick?.Invoke();
                    Drawable drawable2 = SubtractCountButton.Drawable;
                    if (drawable2 != null)
                    {
                        ImageViewUtilities.SetTintColor(drawable2, SubtractButtonUntintedBackgroundColor.ToColor());
                    }
                    break;
                case MotionEventActions.Cancel:
                    Drawable drawable3 = SubtractCountButton.Drawable;
                    if (drawable3 != null)
                    {
                        ImageViewUtilities.SetTintColor(drawable3, SubtractButtonUntintedBackgroundColor.ToColor());
                    }
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches both handlers so the child views stop referring to this instance's
                // methods. This runs only on explicit disposal.
                AddCountButton.Touch -= AddCountButtonOnTouch;
                SubtractCountButton.Touch -= SubtractCountButtonOnTouch;
            }

            base.Dispose(disposing);
        }
    }
}
