// Stand-in for Android.Widget of Mono.Android: the widgets 002 uses, keeping their text, images, checked state, values and layout parameters; toasts are recorded by the host.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        internal string Text { get; }
        public ToastLength Duration { get; set; }
        public GravityFlags Gravity { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId), duration);

        /// <summary>
        /// The offsets are dropped in this stub; Android places the toast by them.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) => Gravity = gravity;

        public void Show() => AndroidHost.Current.Record(this);
    }

    public class TextView : View
    {
        Drawable[] compoundDrawables = new Drawable[4];
        float textSize;

        public TextView(Context context) : base(context)
        {
            textSize = 14 * context.Resources.DisplayMetrics.ScaledDensity;
        }

        public TextView(Context context, IAttributeSet attrs) : this(context) { }

        public string Text { get; set; } = "";
        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public InputTypes InputType { get; set; }
        public int CurrentTextColor { get; private set; } = Color.Black;
        public Typeface Typeface { get; private set; } = Typeface.Default;
        public int MaxLines { get; private set; } = int.MaxValue;
        public int MinLines { get; private set; }

        /// <summary>Read in pixels, set in scaled pixels, as on Android.</summary>
        public float TextSize
        {
            get => textSize;
            set => SetTextSize(ComplexUnitType.Sp, value);
        }

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable,
        }

        public void SetText(string text, BufferType type) => Text = text ?? "";
        public void SetTextSize(ComplexUnitType unit, float size) => textSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetTypeface(Typeface tf) => Typeface = tf;
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);
        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
        public void SetMinLines(int minLines) => MinLines = minLines;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        /// <summary>
        /// These four setters do nothing in this stub; on Android they change horizontal scrolling,
        /// selectable text, the text shadow and the input filters that limit edits.
        /// </summary>
        public void SetHorizontallyScrolling(bool whether) { }
        public void SetTextIsSelectable(bool selectable) { }
        public void SetShadowLayer(float radius, float dx, float dy, Color color) { }
        public void SetFilters(IInputFilter[] filters) { }
        public Drawable[] GetCompoundDrawables() => (Drawable[])compoundDrawables.Clone();
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) => compoundDrawables = new[] { left, top, right, bottom };

        // Wrapping its content, a text view is as wide as its longest line and as high as its lines (at least MinLines) at its text size.
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Lines are split only at '\n' and never wrapped to the width, and MaxLines does not
            // cap the height, unlike Android's text layout.
            var paint = new Paint { TextSize = TextSize };
            var lines = Text.Split('\n');
            int width = (int)Math.Ceiling(lines.Max(paint.MeasureText)) + PaddingLeft + PaddingRight;
            int height = (int)Math.Ceiling(Math.Max(lines.Length, MinLines) * paint.Font.Spacing) + PaddingTop + PaddingBottom;
            SetMeasuredDimension(ResolveSize(width, widthMeasureSpec), ResolveSize(height, heightMeasureSpec));
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
            Clickable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : this(context) { }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            // Only a start below 0 or a stop past the end is rejected here; Android also throws
            // when start is past the end or stop is negative.
            if (start < 0 || stop > Text.Length)
                throw new Java.Lang.IndexOutOfBoundsException($"setSelection({start}, {stop}) out of bounds");
            SelectionStart = start;
            SelectionEnd = stop;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs) : this(context) { }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context) : base(context) { }

        public Drawable ButtonDrawable { get; private set; }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this, value);
            }
        }

        internal void SetCheckedSilently(bool value) => isChecked = value;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        public void SetButtonDrawable(int resId) => ButtonDrawable = resId == 0 ? null : Resources.GetDrawable(resId);
        public void SetButtonDrawable(Drawable drawable) => ButtonDrawable = drawable;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; }
        public float WeightSum { get; set; } = -1;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => Orientation == Orientation.Horizontal
            ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CheckedRadioButtonId { get; private set; } = -1;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal override void Adopt(View child)
        {
            if (child is RadioButton button)
            {
                if (button.Id == NoId)
                    button.Id = GenerateViewId();
                if (button.Checked)
                    ChildChecked(button, true);
            }
        }

        internal void ChildChecked(CompoundButton button, bool isChecked)
        {
            if (!isChecked)
                return;
            (FindViewById(CheckedRadioButtonId) as CompoundButton)?.SetCheckedSilently(CheckedRadioButtonId == button.Id);
            SetCheckedId(button.Id);
        }

        void SetCheckedId(int id)
        {
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
        }

        public void Check(int id)
        {
            if (id == -1)
                ClearCheck();
            else if (FindViewById(id) is CompoundButton button)
                button.Checked = true;
        }

        public void ClearCheck()
        {
            if (CheckedRadioButtonId == -1)
                return;
            (FindViewById(CheckedRadioButtonId) as CompoundButton)?.SetCheckedSilently(false);
            SetCheckedId(-1);
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(RadioGroup group, int checkedId)
            {
                Group = group;
                CheckedId = checkedId;
            }

            public RadioGroup Group { get; }
            public int CheckedId { get; }
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, float initWeight) : base(width, height, initWeight) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        // Each child gets its size (the frame's where it matches it, else what it measures within it) and its place by its gravity
        // (top left unless given) and margins; a child added to a frame laid out is laid out at once.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var child in Children.ToList())
                LayoutChild(child, r - l, b - t);
        }

        public override void OnViewAdded(View child)
        {
            if (Width > 0 && Height > 0)
                LayoutChild(child, Width, Height);
        }

        static void LayoutChild(View child, int width, int height)
        {
            var lp = child.LayoutParameters as MarginLayoutParams ?? new MarginLayoutParams(child.LayoutParameters.Width, child.LayoutParameters.Height);
            child.Measure(Spec(lp.Width, width - lp.LeftMargin - lp.RightMargin), Spec(lp.Height, height - lp.TopMargin - lp.BottomMargin));
            var gravity = (lp as LayoutParams)?.Gravity ?? (GravityFlags)(-1);
            if (gravity == (GravityFlags)(-1))
                gravity = GravityFlags.Top | GravityFlags.Start;
            // Gravity is read left-to-right only: start and end are never swapped for a
            // right-to-left layout, unlike Android.
            int x = Place((int)gravity & 7, width, child.MeasuredWidth, lp.LeftMargin, lp.RightMargin);
            int y = Place(((int)gravity >> 4) & 7, height, child.MeasuredHeight, lp.TopMargin, lp.BottomMargin);
            child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
        }

        static int Spec(int size, int available) => MeasureSpec.MakeMeasureSpec(size >= 0 ? size : available,
            size == ViewGroup.LayoutParams.WrapContent ? MeasureSpecMode.AtMost : MeasureSpecMode.Exactly);

        // A gravity axis (3 bits): 1 centres, 5 pulls to the end (right, bottom), 3 to the start.
        static int Place(int axis, int size, int childSize, int startMargin, int endMargin) => axis switch
        {
            1 => (size - childSize) / 2 + startMargin - endMargin,
            5 => size - childSize - endMargin,
            _ => startMargin,
        };

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable Drawable { get; private set; }
        public bool AdjustViewBounds { get; private set; }
        public ColorFilter ColorFilter { get; private set; }
        ScaleType scaleType = ScaleType.FitCenter;

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageResource(int resId) => Drawable = resId == 0 ? null : Resources.GetDrawable(resId);
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Resources, bm);
        public void SetAdjustViewBounds(bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;
        public void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;
        public ScaleType GetScaleType() => scaleType;
        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType() { }

            public static ScaleType Center { get; } = new ScaleType();
            public static ScaleType CenterCrop { get; } = new ScaleType();
            public static ScaleType CenterInside { get; } = new ScaleType();
            public static ScaleType FitCenter { get; } = new ScaleType();
            public static ScaleType FitEnd { get; } = new ScaleType();
            public static ScaleType FitStart { get; } = new ScaleType();
            public static ScaleType FitXy { get; } = new ScaleType();
            public static ScaleType Matrix { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            Clickable = true;
            Focusable = true;
        }

        public ImageButton(Context context, IAttributeSet attrs) : this(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable IndeterminateDrawable { get; set; } = new ColorDrawable(Color.Transparent);
        public bool Indeterminate { get; set; } = true;
        public int Max { get; set; } = 100;
        /// <summary>
        /// Progress is stored as given here; Android clamps it to the bar's range (0 to Max by
        /// default) and ignores it while Indeterminate is true.
        /// </summary>
        public int Progress { get; set; }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public event EventHandler DataSetChanged;

        public void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Setting the adapter makes no rows here: GetView is never called and DataSetChanged is
        /// not heard, unlike Android's ListView.
        /// </summary>
        public IListAdapter Adapter { get; set; }
        public int SelectedItemPosition { get; private set; } = -1;
        public Drawable Selector { get; private set; }
        public bool DrawSelectorOnTop { get; private set; }

        public void SetSelection(int position) => SelectedItemPosition = Adapter == null ? -1 : Math.Min(position, Adapter.Count - 1);
        public void SetSelector(int resID) => Selector = Resources.GetDrawable(resID);
        public void SetDrawSelectorOnTop(bool onTop) => DrawSelectorOnTop = onTop;
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class NumberPicker : LinearLayout
    {
        IFormatter formatter;
        int value;

        public NumberPicker(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public NumberPicker(Context context, IAttributeSet attrs) : this(context) { }

        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public bool WrapSelectorWheel { get; set; }

        public int Value
        {
            get => value;
            // Value is always clamped here, even with WrapSelectorWheel set, where Android wraps
            // it into range; changing MinValue or MaxValue later does not re-clamp it as Android
            // does.
            set => this.value = Math.Clamp(value, MinValue, Math.Max(MinValue, MaxValue));
        }

        /// <summary>The text the picker shows for its value.</summary>
        public string DisplayedValue => formatter?.Format(Value) ?? Value.ToString();

        public void SetFormatter(IFormatter formatter) => this.formatter = formatter;

        public interface IFormatter
        {
            string Format(int value);
        }
    }
}
