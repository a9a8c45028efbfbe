/*
 * Turns a NumberPicker into a duration chooser, either in whole hours or in quarter-hour steps,
 * with TimeFormatter turning each index into a translated label. SetTimeScale must be called for
 * any of this to apply. It installs the formatter, sets the range and starting value, and turns
 * off wrapping and input focus. It also uses reflection on private NumberPicker fields to recolour
 * the selection divider and remove input filters from the built-in text field. Reflection failures
 * are printed and otherwise ignored, which leaves the default appearance.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Lang.Reflect;
using Common.Utilities;
using Object = Java.Lang.Object;

namespace Common.Droid.Controls
{
    public class TimeDurationPicker : NumberPicker
    {
        int TEXT_COLOR = Android.Graphics.Color.Black;
        int BACKGROUND_COLOR = Android.Graphics.Color.White;
        int SEPARATOR_COLOR = Android.Graphics.Color.Transparent;

        private const int MIN_VALUE = 1;
        private const int MAX_VALUE = 10;
        private const int DEFAULT_VALUE = 1;

        private const float TEXT_SIZE = 20;

        private int mTextColor;
        private float mTextSize;
        private bool mEnableFocusability;

        private TimeScaleEnum TimeScale;

        /// <summary>
        /// Both constructors leave the picker unconfigured until SetTimeScale is called.
        /// </summary>
        public TimeDurationPicker(Context context) : base(context)
        {
        }

        public TimeDurationPicker(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
        {
        }
        
        public void SetTimeScale(TimeScaleEnum scale)
        {
            TimeScale = scale;
            // The scale is stored before initView because initView reads it for both the formatter
            // and the range.
            initView();
        }

        void initView()
        {
            SetFormatter(new TimeFormatter(TimeScale));

            // Scales other than Hours and Minutes keep the picker's existing range and value.
            switch(TimeScale)
            {
                case TimeScaleEnum.Hours:
                    MinValue = 0;
                    // Hours: indices 0 to 99 map directly to 0 to 99 hours.
                    MaxValue = 99;
                    Value = 0;
                    break;
                case TimeScaleEnum.Minutes:
                    MinValue = 0;
                    // Minutes: indices 0 to 3 are quarter hours, shown as 0, 15, 30 and 45
                    // minutes.
                    MaxValue = 3;
                    Value = 0;
                    break;
            }

            // Without wrapping, scrolling stops at the ends instead of jumping from the maximum
            // back to 0.
            WrapSelectorWheel = false;
            // Blocking descendant focus keeps the inner text field from taking focus, so values
            // are picked by scrolling rather than typing.
            SetFocusability(false);
            SetSeparatorColor();

            try
            {
                // Use a reflection trick to disable filters
                var inputTextField = Java.Lang.Class.FromType(typeof(NumberPicker)).GetDeclaredField("mInputText");
                // A private field must be marked accessible before Get can read it from this
                // instance.
                inputTextField.Accessible = true;
                var inputText = (EditText)inputTextField.Get(this);
                // An empty filter array replaces the picker's own input filters on the text field.
                inputText.SetFilters(new IInputFilter[0]);
            }
            catch (IllegalAccessException e)
            {
                e.PrintStackTrace();
            }
            catch (IllegalArgumentException e)
            {
                e.PrintStackTrace();
            }
            catch (NoSuchFieldException e)
            {
                e.PrintStackTrace();
            }
        }

        public void SetSeparatorColor()
        {
            // Searches the platform NumberPicker's declared fields by name and stops at the first
            // match. If no field is named mSelectionDivider, nothing changes.
            var pickerFields = Java.Lang.Class.FromType(typeof(NumberPicker)).GetDeclaredFields();
            foreach (Java.Lang.Reflect.Field pf in pickerFields)
            {
                if (pf.Name == "mSelectionDivider")
                {
                    pf.Accessible = true;
                    try
                    {
                        // The divider drawable is replaced by a solid ColorDrawable in the app's
                        // primary colour.
                        pf.Set(this, new ColorDrawable(Resources.GetColor(Resource.Color.primary)));
                    }
                    catch (IllegalAccessException e)
                    {
                        e.PrintStackTrace();
                    }
                    catch (IllegalArgumentException e)
                    {
                        e.PrintStackTrace();
                    }

                    break;
                }
            }
        }

        public void setTextColor(int textColor)
        {
            mTextColor = textColor;
            updateTextAttributes();
        }

        public void setTextSize(float textSize)
        {
            mTextSize = textSize;
            updateTextAttributes();
        }

        private void updateTextAttributes()
        {
            // Stops at the first EditText child. Once the wheel paint field is made accessible,
            // the picker is invalidated and the loop ends; other children are skipped.
            for (int i = 0; i < ChildCount; i++)
            {
                View child = GetChildAt(i);
                if (child is EditText)
                {
                    try
                    {
                        Java.Lang.Reflect.Field selectorWheelPaintField = Java.Lang.Class.FromType(typeof(NumberPicker))
                                .GetDeclaredField("mSelectorWheelPaint");
                        selectorWheelPaintField.Accessible = true;
                        Invalidate();
                        return;
                    }
                    catch (IllegalAccessException e)
                    {
                        e.PrintStackTrace();
                    }
                    catch (IllegalArgumentException e)
                    {
                        e.PrintStackTrace();
                    }
                    catch (NoSuchFieldException e)
                    {
                        e.PrintStackTrace();
                    }
                }
            }
        }

        /**
         * Is focusability enable when displaying the content.
         * @param isFocusable If focusability enable when displaying the content.
         */
        void SetFocusability(bool isFocusable)
        {
            mEnableFocusability = isFocusable;
            // AfterDescendants lets child views take focus, while BlockDescendants keeps focus on
            // the picker itself.
            DescendantFocusability = isFocusable ? DescendantFocusability.AfterDescendants : DescendantFocusability.BlockDescendants;
        }

        float pixelsToSp(Context context, float px)
        {
            // Divides by the scaled density; for example, 40 px at a scaled density of 2 is 20 sp.
            // spToPixels does the reverse.
            return px / context.Resources.DisplayMetrics.ScaledDensity;
        }

        float spToPixels(Context context, float sp)
        {
            return sp * context.Resources.DisplayMetrics.ScaledDensity;
        }
    }

    public class TimeFormatter : Object, NumberPicker.IFormatter
    {
        TimeScaleEnum Scale;

        public TimeFormatter(TimeScaleEnum timeScale)
        {
            Scale = timeScale;
        }

        /// <summary>
        /// Receives the picker index, not a duration. For Minutes the index is multiplied by 15, so
        /// index 3 formats 45.
        /// </summary>
        public string Format(int value)
        {
            switch (Scale)
            {
                case TimeScaleEnum.Hours:
                    return Language.TranslateNumber(value, "1 hour", "{0} hours");
                case TimeScaleEnum.Minutes:
                    return Language.TranslateNumber(value * 15, "1 minute", "{0} minutes");
            }

            // Any other scale produces an empty label.
            return "";
        }
    }
}
