/*
 * Bridges a cross-platform CameraPreview element to a native frame layout that stacks a camera
 * preview surface, a black letterbox scrim, a fading zoom label and a lazily created screen-flash
 * overlay. The renderer routes the element's flash-toggle and take-photo events into the native
 * view, and routes the surface's PhotoSaved event back to the element. Detach removes exactly
 * those three subscriptions and stops the preview. It runs before each new element is attached and
 * again on dispose. The native view builds its children once in init, resizes the scrim on every
 * size change, and shows the zoom factor whenever the surface reports a zoom change.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Android.Views;
using Android.Animation;
using Android.Hardware.Camera2;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Common.Controls;
using Common.Droid.Controls;

namespace Common.Droid.CustomRenderers
{
    public class CameraPreviewRenderer : ViewRenderer<CameraPreview, CameraPreview_Android>
    {
        /// <summary>
        /// Makes Dispose run its cleanup once, even if Dispose is called repeatedly.
        /// </summary>
        private bool IsDisposed;
        /// <summary>
        /// Assigned only when this renderer creates the native view; later elements reuse the same
        /// view.
        /// </summary>
        private CameraPreview_Android CurrentControl;
        private CameraPreview CurrentElement;

        public CameraPreviewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraPreview> e)
        {
            base.OnElementChanged(e);

            // Detach acts on the stored previous element, so it must run before CurrentElement is
            // replaced; the repeated call for NewElement only removes handlers that are already
            // gone, which a .NET event ignores.
            if (e.OldElement != null)
            {
                Detach();
            }
            if (e.NewElement != null)
            {
                Detach();
                CurrentElement = e.NewElement;

                // The native view is created once per renderer, so the subscriptions below always
                // target the same CurrentControl.
                if (Control == null)
                {
                    CurrentControl = new CameraPreview_Android(Context); 
                    SetNativeControl(CurrentControl);
                }

                // Each += here has a matching -= in Detach; a missing one would leave an old
                // element receiving flash, shutter or photo events.
                CurrentElement.FlashOnOffHandler += CurrentControl.OnTurnFlashOnOff;
                CurrentElement.TakePhotoHandler += CurrentControl.OnTakePhoto;
                CurrentControl.Preview.PhotoSaved += CurrentElement.OnPhotoSaved;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            IsDisposed = true;

            // Handlers are unhooked only on the managed path (disposing true), not from a
            // finalizer.
            if (disposing)
            {
                Detach();
            }

            base.Dispose(disposing);
        }

        private void Detach()
        {
            // Before the first element arrives, both fields are null, so this does nothing.
            if (CurrentControl != null && CurrentElement != null)
            {
                // PhotoSaved is unhooked before Stop, so a save raised while stopping no longer
                // reaches the outgoing element.
                CurrentControl.Preview.PhotoSaved -= CurrentElement.OnPhotoSaved;
                CurrentControl.Stop();
                CurrentElement.FlashOnOffHandler -= CurrentControl.OnTurnFlashOnOff;
                CurrentElement.TakePhotoHandler -= CurrentControl.OnTakePhoto;
            }
        }
    }

    public class CameraPreview_Android : FrameLayout
    {
        /// <summary>
        /// Public so the renderer can subscribe to the surface's PhotoSaved event.
        /// </summary>
        public CameraPreviewSurface Preview;
        private CameraScrimView ScrimView;
        private TextView ZoomLabel;
        private View ScreenFlashView;

        /// <summary>
        /// All three Android constructors funnel into init, so the child views exist however the
        /// view is inflated.
        /// </summary>
        public CameraPreview_Android(Context context) : base(context)
        {
            init();
        }

        public CameraPreview_Android(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        public CameraPreview_Android(Context context, IAttributeSet attrs, int defStyleAttr) :
                base(context, attrs, defStyleAttr)
        {
            init();
        }

        private void init()
        {
            // The inflated layout must contain surface_container, because the preview surface is
            // added to it below.
            View.Inflate(Context, Resource.Layout.camera_preview, this);
            this.SetBackgroundColor(Color.Black);

            RelativeLayout surfaceContainer = FindViewById<RelativeLayout>(Resource.Id.surface_container);
            Preview = new CameraPreviewSurface(Context, false);
            Preview.ZoomChanged += Preview_OnZoomChanged;
            Preview.LayoutParameters = new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Index 0 puts the surface beneath any views the layout already placed in the
            // container.
            surfaceContainer.AddView(Preview, 0);

            ScrimView = new CameraScrimView(Context);
            ScrimView.LayoutParameters = new LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // The scrim and label are added after the inflated layout, so FrameLayout draws them
            // on top of the preview.
            AddView(ScrimView);

            ZoomLabel = new TextView(Context);
            ZoomLabel.SetTextColor(Color.White);
            ZoomLabel.SetTextSize(ComplexUnitType.Sp, 18);
            ZoomLabel.SetBackgroundColor(Color.Transparent);
            // Starts fully transparent; only ShowZoomLabel makes it visible.
            ZoomLabel.Alpha = 0;
            ZoomLabel.LayoutParameters = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            AddView(ZoomLabel);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            // Half the gap between the two sides. For example, 1080 by 1920 gives 840 / 2 = 420,
            // so two 420-pixel bars leave a centred 1080 by 1080 square.
            ScrimView.ScrimSize = Math.Abs(w - h) / 2;

            // The label's margin was computed from the old size, so it is hidden rather than left
            // misplaced.
            HideZoomLabel();
        }

        public void OnTakePhoto(object sender, EventArgs e)
        {
            // FlashScreen is handed to the surface as the callback for the visual shutter effect.
            Preview?.TakePicture(FlashScreen);
        }

        public void OnTurnFlashOnOff(object sender, EventArgs e)
        {
            Preview?.ToggleFlash();
        }

        public void Stop()
        {
            Preview?.Stop();
        }

        private void FlashScreen()
        {
            // Created on first use and added last, so it covers the scrim and the zoom label.
            if (ScreenFlashView == null)
            {
                ScreenFlashView = new View(Context)
                {
                    Clickable = false
                };
                ScreenFlashView.SetBackgroundColor(Color.Black);
                AddView(ScreenFlashView);
            }

            // Resetting to 0 makes a second shot start from transparent, even if the previous fade
            // had not finished.
            ScreenFlashView.Alpha = 0f;
            // Fades to black over 100 ms; the end action then fades back out over another 100 ms.
            ScreenFlashView.Animate().Alpha(1f).SetDuration(100).WithEndAction(
                                       new Java.Lang.Runnable(() =>
                                       {
                                           ScreenFlashView.Animate().Alpha(0f).SetDuration(100);
                                       })).Start();
        }

        private void Preview_OnZoomChanged(object sender, float zoomFactor)
        {
            ShowZoomLabel(zoomFactor);
        }

        private void ShowZoomLabel(float zoomFactor)
        {
            FrameLayout.LayoutParams lp = (FrameLayout.LayoutParams)ZoomLabel.LayoutParameters;
            // The label is already centred by gravity, so the top margin pushes it down. For
            // example, with a 1080-pixel shorter side and a 50-pixel label, the margin is 540 - 50
            // = 490.
            lp.TopMargin = (Math.Min(Height, Width) / 2) - ZoomLabel.Height;
            ZoomLabel.LayoutParameters = lp;

            // A fixed '.' separator and one decimal place make 2.46 show as "x2.5" in every
            // locale.
            string labelText = "x" + zoomFactor.ToString("0.0", new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." });
            ZoomLabel.SetText(labelText, TextView.BufferType.Normal);

            // Make sure we cancel any current animation so we don't get double-blinking
            ZoomLabel.ClearAnimation();
            // Shown at full opacity, then faded out over 500 ms after a one-second delay.
            ZoomLabel.Alpha = 1;
            ZoomLabel.Animate().Alpha(0).SetStartDelay(1000).SetDuration(500);
        }

        private void HideZoomLabel()
        {
            ZoomLabel.ClearAnimation();
            ZoomLabel.Alpha = 0;
        }
    }

    /// <summary>
    /// Draws two black bars that mask the preview down to a centred square.
    /// </summary>
    public class CameraScrimView : View
    {
        private int scrimSize;
        private Paint paint;

        public int ScrimSize
        {
            get { return scrimSize; }
            set
            {
                scrimSize = value;
                // Invalidate forces OnDraw to run again with the new bar size.
                Invalidate();
            }
        }

        public CameraScrimView(Context context) : base(context)
        {
            paint = new Paint();
            paint.AntiAlias = true;
            paint.Dither = true;
            paint.Color = Color.Black;
            paint.SetStyle(Paint.Style.Fill);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // In portrait the bars go on the top and bottom; otherwise on the left and right. A
            // square view has ScrimSize 0 and draws nothing visible.
            if (Height > Width)
            {
                canvas.DrawRect(0, 0, Width, ScrimSize, paint);
                canvas.DrawRect(0, Height - scrimSize, Width, Height, paint);
            }
            else
            {
                canvas.DrawRect(0, 0, ScrimSize, Height, paint);
                canvas.DrawRect(Width - ScrimSize, 0, Width, Height, paint);
            }
        }
    }
}
