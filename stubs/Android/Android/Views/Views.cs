// Stand-in for the rest of Android.Views of Mono.Android: motion events, gesture detectors, surfaces, the display and window manager, layout inflation and view animators.
using System;
using System.Linq;
using System.Runtime.Loader;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float x, y;

        MotionEvent() { }

        public MotionEventActions Action { get; private set; }
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public float RawX { get; private set; }
        public float RawY { get; private set; }
        /// <summary>
        /// PointerCount is fixed at 1 in this stub, whereas Android reports how many pointers are
        /// down.
        /// </summary>
        public int PointerCount => 1;

        public float GetX() => x;
        public float GetY() => y;

        /// <summary>
        /// metaState is ignored here, unlike Android, which keeps it on the event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, x = x, y = y, RawX = x, RawY = y };

        internal MotionEvent Offset(float dx, float dy) =>
            new MotionEvent { DownTime = DownTime, EventTime = EventTime, Action = Action, x = x + dx, y = y + dy, RawX = RawX, RawY = RawY };
    }

    /// <summary>Sees a down and an up close together as a single tap.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        readonly int touchSlop;
        MotionEvent down;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
            touchSlop = ViewConfiguration.Get(context).ScaledTouchSlop;
        }

        /// <summary>
        /// Only down and single tap are reported here; OnScroll, OnFling, OnLongPress, OnShowPress
        /// and the double-tap callbacks are never called, unlike Android.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = e;
                    return listener.OnDown(e);
                case MotionEventActions.Up when down != null && Math.Abs(e.GetX() - down.GetX()) <= touchSlop && Math.Abs(e.GetY() - down.GetY()) <= touchSlop:
                    down = null;
                    var handled = listener.OnSingleTapUp(e);
                    // OnSingleTapConfirmed is called at once on the up here; Android calls it only
                    // after the double-tap timeout passes with no second tap.
                    return (listener as IOnDoubleTapListener)?.OnSingleTapConfirmed(e) ?? false || handled;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    down = null;
                    break;
            }
            return false;
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);
            bool OnDoubleTapEvent(MotionEvent e);
            bool OnSingleTapConfirmed(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }
    }

    /// <summary>The stand-in screen has one pointer, so no pinch is ever seen.</summary>
    public class ScaleGestureDetector : Java.Lang.Object
    {
        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }

        public float ScaleFactor => 1;
        public bool IsInProgress => false;

        public bool OnTouchEvent(MotionEvent e) => true;

        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
            public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
        }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        ViewConfiguration(DisplayMetrics metrics)
        {
            ScaledTouchSlop = (int)(8 * metrics.Density + 0.5f);
        }

        public int ScaledTouchSlop { get; }

        public static ViewConfiguration Get(Context context) => new ViewConfiguration(context.Resources.DisplayMetrics);
    }

    public sealed class Surface : Java.Lang.Object { }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        Surface Surface { get; }
        void AddCallback(ISurfaceHolderCallback callback);
        void RemoveCallback(ISurfaceHolderCallback callback);
    }

    /// <summary>The stand-in has no compositor: the surface is never created.</summary>
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { }

        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public SurfaceView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        readonly SurfaceHolder holder = new SurfaceHolder();

        public ISurfaceHolder Holder => holder;

        /// <summary>
        /// Both Z-order setters do nothing in this stub; on Android they change where the surface
        /// is layered against the window.
        /// </summary>
        public void SetZOrderMediaOverlay(bool isMediaOverlay) { }

        public void SetZOrderOnTop(bool onTop) { }

        // The surface is made when the view is first laid out with a size; the holder's callbacks hear of it and of each new size.
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            if (w == 0 || h == 0)
                return;
            bool created = holder.Surface == null;
            holder.Surface ??= new Surface();
            foreach (var callback in holder.Callbacks.ToArray())
            {
                if (created)
                    callback.SurfaceCreated(holder);
                callback.SurfaceChanged(holder, Format.Rgb565, w, h);
            }
        }

        /// <summary>
        /// The holder never calls SurfaceDestroyed in this stub, unlike Android, which calls it
        /// when the surface goes away, for example when the view leaves its window.
        /// </summary>
        sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            internal readonly System.Collections.Generic.List<ISurfaceHolderCallback> Callbacks = new System.Collections.Generic.List<ISurfaceHolderCallback>();

            public Surface Surface { get; internal set; }
            public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
            public void RemoveCallback(ISurfaceHolderCallback callback) => Callbacks.Remove(callback);
        }
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    /// <summary>The stand-in's screen, upright.</summary>
    public class Display : Java.Lang.Object
    {
        readonly DisplayMetrics metrics;

        internal Display(DisplayMetrics metrics)
        {
            this.metrics = metrics;
        }

        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
        public int Width => metrics.WidthPixels;
        public int Height => metrics.HeightPixels;

        public void GetSize(Point outSize) => outSize.Set(metrics.WidthPixels, metrics.HeightPixels);
        /// <summary>
        /// GetRealSize gives the same size as GetSize here; on Android the real size also counts
        /// the system decorations that GetSize leaves out.
        /// </summary>
        public void GetRealSize(Point outSize) => GetSize(outSize);
        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(metrics);
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public WindowManager(DisplayMetrics metrics)
        {
            DefaultDisplay = new Display(metrics);
        }

        public Display DefaultDisplay { get; }
    }

    /// <summary>Builds views from the app's layout files: element names are view classes, and the id, text, visibility, size, orientation, image and background attributes are applied.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = AppResources.AndroidNs;

        LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var xml = AndroidHost.Current.Resources.Table.Xml(resource);
            // A merge root is added to root even when attachToRoot is false, and a null root fails
            // inside Add; Android throws InflateException unless root is given and attachToRoot is
            // true.
            if (xml.Name.LocalName == "merge")
            {
                foreach (var child in xml.Elements())
                    Add(child, root);
                return root;
            }
            var view = Create(xml, root);
            // With attachToRoot true and a null root this throws from AddView, while Android
            // ignores attachToRoot when root is null and returns the view.
            if (attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        void Add(XElement e, ViewGroup parent)
        {
            if (e.Name.LocalName == "include")
            {
                Inflate(Id((string)e.Attribute("layout")), parent, true);
                return;
            }
            parent.AddView(Create(e, parent));
        }

        View Create(XElement e, ViewGroup parent)
        {
            var name = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
            var type = name.Contains('.')
                ? AssemblyLoadContext.GetLoadContext(typeof(View).Assembly).Assemblies.Select(a => a.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(t => t != null)
                : new[] { "Android.Widget.", "Android.Views." }.Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new InflateException($"Binary XML file: Error inflating class {name}");
            // The (Context, IAttributeSet) constructor gets null here, so XML attributes reach the
            // view only through those applied below; Android passes the element's attribute set.
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is var withAttrs && withAttrs != null
                ? withAttrs.Invoke(new object[] { Context, null })
                : Activator.CreateInstance(type, Context));

            string Attr(string attr) => (string)e.Attribute(android + attr);
            var resources = AndroidHost.Current.Resources;
            var lp = parent?.NewLayoutParams() ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lp.Width = Size(Attr("layout_width"));
            lp.Height = Size(Attr("layout_height"));
            if (Attr("layout_weight") is string weight && lp is LinearLayout.LayoutParams linear)
                linear.Weight = float.Parse(weight, System.Globalization.CultureInfo.InvariantCulture);
            view.LayoutParameters = lp;
            if (Attr("id") is string id)
                view.Id = Id(id);
            if (Attr("visibility") is string visibility)
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (Attr("background") is string background)
            {
                if (background.StartsWith("@drawable/", StringComparison.Ordinal))
                    view.SetBackgroundResource(Id(background));
                else
                    view.SetBackgroundColor(new Color(AppResources.Color(background, resources.Table)));
            }
            if (Attr("text") is string text && view is TextView textView)
                textView.Text = text.StartsWith("@string/", StringComparison.Ordinal) ? resources.GetString(Id(text)) : text;
            if (Attr("src") is string src && view is ImageView imageView)
                imageView.SetImageResource(Id(src));
            if (Attr("orientation") is string orientation && view is LinearLayout layout)
                layout.Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            if (view is ViewGroup group)
                foreach (var child in e.Elements())
                    Add(child, group);
            return view;

            int Size(string value) => value switch
            {
                null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
                "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
                _ => (int)resources.Table.Dimension(value, resources.DisplayMetrics),
            };
        }

        static int Id(string reference)
        {
            var slash = reference.IndexOf('/');
            var type = reference.Substring(1, slash - 1).TrimStart('+');
            var id = AndroidHost.Current.Resources.Table.Id(type, reference.Substring(slash + 1));
            return id != 0 ? id : throw new InflateException("No resource found for " + reference);
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }

    /// <summary>Runs at once what the animation would end with, after its delay and duration on the main thread.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        float? alpha;
        long duration = 300, startDelay;
        Java.Lang.IRunnable endAction;
        bool started;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
            new Handler(Looper.MainLooper).Post(Start);
        }

        public ViewPropertyAnimator Alpha(float value) { alpha = value; return this; }
        public ViewPropertyAnimator SetDuration(long value) { duration = value; return this; }
        public ViewPropertyAnimator SetStartDelay(long value) { startDelay = value; return this; }
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { endAction = runnable; return this; }

        public void Start()
        {
            if (started)
                return;
            started = true;
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                if (alpha.HasValue)
                    view.Alpha = alpha.Value;
                endAction?.Run();
            }, startDelay + duration);
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    /// <summary>Keeps whether the soft keyboard is shown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsAcceptingText { get; private set; }

        /// <summary>
        /// The view and flags are ignored and the call always returns true; Android returns false
        /// when it does not make the request.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags) => IsAcceptingText = true;

        /// <summary>
        /// The window token and flags are ignored here; the keyboard is marked hidden whatever
        /// window is named.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = IsAcceptingText;
            IsAcceptingText = false;
            return wasShown;
        }
    }
}
