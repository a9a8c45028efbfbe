// Stand-in for Android.Views.View and ViewGroup of Mono.Android: the view tree with the state the code sets and reads, its events and touch dispatch, and the children of a group that match it laid out to its area; no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public interface IViewParent { }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6,
    }

    public enum DescendantFocusability
    {
        BeforeDescendants = 131072,
        AfterDescendants = 262144,
        BlockDescendants = 393216,
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
        VirtualKey = 1,
        KeyboardTap = 3,
        ClockTick = 4,
        ContextClick = 6,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        FillHorizontal = 7,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        FillVertical = 112,
        Fill = 119,
        Start = 8388611,
        End = 8388613,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = int.MinValue,
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        /// <summary>
        /// Focus is one field shared by every view in the process, where Android keeps a focused
        /// view per window.
        /// </summary>
        static View focused;
        IOnClickListener onClickListener;
        int measuredWidth, measuredHeight;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public int Id { get; set; } = NoId;
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool HapticFeedbackEnabled { get; set; } = true;
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public Drawable Background { get; private set; }
        public Animations.Animation Animation { get; private set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth => measuredWidth;
        public int MeasuredHeight => measuredHeight;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public bool IsFocused => focused == this;
        /// <summary>
        /// Any view with a parent gets its root's token and a root gets null, where Android gives a
        /// token only to views attached to a window.
        /// </summary>
        public IBinder WindowToken => Parent == null ? null : RootView.token;
        public View RootView => Parent is View parent ? parent.RootView : this;
        protected int SuggestedMinimumWidth => Math.Max(0, Background?.IntrinsicWidth ?? 0);
        protected int SuggestedMinimumHeight => Math.Max(0, Background?.IntrinsicHeight ?? 0);

        readonly IBinder token = new WindowBinder();

        sealed class WindowBinder : Java.Lang.Object, IBinder { }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        static int nextGeneratedId = 1;

        /// <summary>
        /// The first id returned here is 2, where Android's first generated id is 1.
        /// </summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextGeneratedId);

        public float GetX() => Left + TranslationX;
        public float GetY() => Top + TranslationY;

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public virtual View FindViewById(int id) => id == Id ? this : null;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindFocus() => IsFocused ? this : (this as ViewGroup)?.Children.Select(c => c.FindFocus()).FirstOrDefault(v => v != null);

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Resources.GetDrawable(resid);
        public void SetBackground(Drawable background) => Background = background;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetWillNotDraw(bool willNotDraw) { }
        public void Invalidate() { }
        /// <summary>
        /// Requesting layout does nothing here; Android schedules a new measure and layout pass, so
        /// here only an explicit Layout call moves views.
        /// </summary>
        public void RequestLayout() { }

        public bool RequestFocus()
        {
            // Only the focusable flags are checked, where Android also refuses a view that is not
            // visible or whose ancestors block descendant focus; DescendantFocusability is never
            // read here.
            if (!Focusable && !FocusableInTouchMode)
                return false;
            if (focused == this)
                return true;
            var previous = focused;
            focused = this;
            previous?.FocusChange?.Invoke(previous, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (focused != this)
                return;
            // Focus is just dropped here, where Android outside touch mode moves it to the first
            // focusable view from the top.
            focused = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public void BringToFront() => (Parent as ViewGroup)?.MoveToFront(this);

        public void GetHitRect(Rect outRect) => outRect.Set((int)GetX(), (int)GetY(), (int)GetX() + Width, (int)GetY() + Height);

        public void GetLocationOnScreen(int[] location)
        {
            // Only positions and translations up the parent chain are summed; Android also
            // subtracts scroll offsets and adds the window's place on screen.
            int x = 0, y = 0;
            for (View v = this; v != null; v = v.Parent as View)
            {
                x += (int)v.GetX();
                y += (int)v.GetY();
            }
            location[0] = x;
            location[1] = y;
        }

        public void StartAnimation(Animations.Animation animation)
        {
            Animation?.Cancel();
            Animation = animation;
            animation.Start(new Handler(Looper.MainLooper));
        }

        public void ClearAnimation()
        {
            Animation?.Cancel();
            Animation = null;
        }

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        /// <summary>
        /// Nothing vibrates; the result is just the flag.
        /// </summary>
        public bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => HapticFeedbackEnabled;

        public void SetOnClickListener(IOnClickListener l)
        {
            onClickListener = l;
            Clickable = true;
        }

        /// <summary>A tap on the view: its click listener and Click handlers run.</summary>
        public virtual bool PerformClick()
        {
            if (onClickListener == null && Click == null)
                return false;
            onClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return LongClick != null && args.Handled;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // A disabled but clickable view returns false here, where Android still consumes its
            // touches, and a click fires on any Up, without Android's check that the press stayed
            // inside the view.
            if (!Clickable || !Enabled)
                return false;
            if (e.Action == MotionEventActions.Up)
                PerformClick();
            return true;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.measuredWidth = measuredWidth;
            this.measuredHeight = measuredHeight;
        }

        public static int GetDefaultSize(int size, int measureSpec) =>
            MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);

        public static int ResolveSize(int size, int measureSpec) => MeasureSpec.GetMode(measureSpec) switch
        {
            MeasureSpecMode.Exactly => MeasureSpec.GetSize(measureSpec),
            MeasureSpecMode.AtMost => Math.Min(size, MeasureSpec.GetSize(measureSpec)),
            _ => size,
        };

        /// <summary>Places the view; a change of size calls OnSizeChanged, and every placing OnLayout.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldWidth = Width, oldHeight = Height;
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            if (Width != oldWidth || Height != oldHeight)
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnDraw(Canvas canvas) { }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000));
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        internal IReadOnlyList<View> Children => children;

        public int ChildCount => children.Count;
        public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public int IndexOfChild(View child) => children.IndexOf(child);

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.Parent = this;
            Adopt(child);
            children.Insert(index < 0 ? children.Count : index, child);
            OnViewAdded(child);
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.Parent = null;
                OnViewRemoved(view);
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in children.ToList())
                RemoveView(child);
        }

        internal virtual void Adopt(View child) { }

        internal void MoveToFront(View child)
        {
            if (children.Remove(child))
                children.Add(child);
        }

        public virtual void OnViewAdded(View child) { }
        public virtual void OnViewRemoved(View child) { }

        // A child that matches its parent in both directions gets the parent's whole area, as in a frame or relative layout.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var child in children.Where(c => c.LayoutParameters?.Width == LayoutParams.MatchParent && c.LayoutParameters.Height == LayoutParams.MatchParent).ToList())
            {
                child.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly));
                child.Layout(0, 0, r - l, b - t);
            }
        }

        internal LayoutParams NewLayoutParams() => GenerateDefaultLayoutParams();

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (!OnInterceptTouchEvent(e))
            {
                float x = e.GetX(), y = e.GetY();
                // Each event is hit-tested afresh, where Android keeps the child that took the
                // Down as the target for the rest of the gesture.
                foreach (var child in Enumerable.Reverse(children).Where(c => c.Visibility == ViewStates.Visible))
                {
                    if (x < child.GetX() || y < child.GetY() || x >= child.GetX() + child.Width || y >= child.GetY() + child.Height)
                        continue;
                    if (child.DispatchTouchEvent(e.Offset(-child.GetX(), -child.GetY())))
                        return true;
                }
            }
            return base.DispatchTouchEvent(e);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
