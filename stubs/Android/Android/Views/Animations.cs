// Stand-in for Android.Views.Animations of Mono.Android: animations that start and end on the main thread after their offset and duration; nothing moves.
using System;
using System.Globalization;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android.Views.Animations
{
    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
        RelativeToParent = 2,
    }

    public interface IInterpolator { }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator { }

    public abstract class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        Handler handler;
        Action end;

        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public int RepeatCount { get; set; }
        public bool FillAfter { get; set; }
        public IInterpolator Interpolator { get; set; }
        public bool HasStarted { get; private set; }
        public bool HasEnded { get; private set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        internal void Start(Handler handler)
        {
            this.handler = handler;
            HasStarted = true;
            HasEnded = false;
            handler.PostDelayed(() => AnimationStart?.Invoke(this, new AnimationStartEventArgs(this)), StartOffset);
            if (RepeatCount != Infinite)
                handler.PostDelayed(end = End, StartOffset + Duration * (RepeatCount + 1));
        }

        void End()
        {
            if (HasEnded)
                return;
            HasEnded = true;
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }

        public void Cancel()
        {
            if (!HasStarted || HasEnded)
                return;
            if (end != null)
                handler.Looper.Remove(end);
            End();
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class TranslateAnimation : Animation
    {
        /// <summary>
        /// The deltas are dropped, as are the arguments of the rotate and alpha constructors below;
        /// Android keeps them to move, turn or fade the view's drawing.
        /// </summary>
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees) { }

        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }

    public class AnimationUtils : Java.Lang.Object
    {
        /// <summary>An animation resource: its root element gives the kind, and its duration, offset and repeat count are read.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var xml = AndroidHost.Current.Resources.Table.Xml(id);
            var android = AppResources.AndroidNs;
            float F(string name) => float.Parse(((string)xml.Attribute(android + name) ?? "0").TrimEnd('%'), CultureInfo.InvariantCulture);
            // Any root other than rotate or alpha, set and scale included, becomes a translate
            // here, where Android builds those kinds and throws on an unknown name.
            Animation animation = xml.Name.LocalName switch
            {
                "rotate" => new RotateAnimation(F("fromDegrees"), F("toDegrees")),
                "alpha" => new AlphaAnimation(F("fromAlpha"), F("toAlpha")),
                _ => new TranslateAnimation(F("fromXDelta"), F("toXDelta"), F("fromYDelta"), F("toYDelta")),
            };
            animation.Duration = (long)F("duration");
            animation.StartOffset = (long)F("startOffset");
            var repeat = (string)xml.Attribute(android + "repeatCount");
            animation.RepeatCount = repeat == "infinite" ? Animation.Infinite : (int)F("repeatCount");
            return animation;
        }
    }
}
