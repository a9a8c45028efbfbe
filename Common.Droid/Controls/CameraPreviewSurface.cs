/*
 * Wraps the camera with index 0 in a surface view that shows a live preview and takes square
 * photos, and in scanner mode it also streams raw preview frames. Init opens the camera. The
 * holder callbacks then configure and start the preview in SurfaceChanged, release the camera in
 * SurfaceDestroyed and reopen it in SurfaceCreated. Touches reach two gesture detectors whose
 * listeners call back into OnFocus and OnZoom. Results leave through the PhotoSaved,
 * PreviewFrameReady and ZoomChanged events.
 */
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Util;
using Android.Views;
using ApxLabs.FastAndroidCamera;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Common.Droid.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Camera = Android.Hardware.Camera;

namespace Common.Droid.Controls
{
    public class CameraPreviewSurface : SurfaceView, ISurfaceHolderCallback, Camera.IPictureCallback, Camera.IAutoFocusCallback
    {
        #region Variables

        private const int CAMERA_ID = 0;

        private static string TAG = "CameraPreview";

        public event EventHandler<PhotoFile> PhotoSaved;
        /// <summary>
        /// Raised for each scanner frame. The listener hands the buffer back to the camera as soon
        /// as handlers return, so handlers must finish with it synchronously.
        /// </summary>
        public event EventHandler<FastJavaByteArray> PreviewFrameReady;
        public event EventHandler<float> ZoomChanged;

        public Camera Camera;
        private IList<Camera.Size> SupportedPreviewSizes;
        private IList<Camera.Size> SupportedPictureSizes;
        private Camera.Size OptimalPreviewSize;
        private Camera.Size OptimalPictureSize;
        private int FocusAreaSize;
        /// <summary>
        /// Set during a capture so that a second TakePicture reports cancellation instead of
        /// calling the camera again.
        /// </summary>
        private bool IsCameraBusy;

        public int LastCameraDisplayOrientationDegree = 0;

        private CameraEventsListener FrameListener;
        private ScaleGestureDetector ZoomGestureDetector;
        private GestureDetector TapGestureDetector;

        /// <summary>
        /// Supported zoom ratios in hundredths, where 100 is 1x. The camera's Zoom parameter is an
        /// index into this list, which stays empty when zoom is unsupported.
        /// </summary>
        private List<int> CameraZoomRatios = new List<int>();
        /// <summary>
        /// Kept unsnapped between pinch steps so that small scale factors accumulate even before
        /// they reach the next supported ratio.
        /// </summary>
        private float CurrentZoomFactor = 1.0f;
        private float MinZoomFactor = 1.0f;
        private float MaxZoomFactor = 1.0f;

        /// <summary>
        /// Scanner mode means raw frame delivery, the highest frame-rate range and torch flash,
        /// with no preview or picture size selection. Only the first constructor sets it; the
        /// attribute-based constructors leave it false.
        /// </summary>
        private bool IsQRScanner;

        #endregion

        #region Constructor

        public CameraPreviewSurface(Context context, bool isQRScanner) : base(context)
        {
            IsQRScanner = isQRScanner;
            Init();
        }

        public CameraPreviewSurface(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public CameraPreviewSurface(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        private void Init()
        {
            if (IsQRScanner)
            {
                FrameListener = new CameraEventsListener(this);
            }
            Holder.AddCallback(this);
            FocusAreaSize = Resources.GetDimensionPixelSize(Resource.Dimension.camera_focus_area_size);
            SetZOrderMediaOverlay(true);

            // Opening the camera here lets OnMeasure size the view from the supported sizes before
            // the surface exists.
            Start();
        }

        #endregion

        #region Start, Stop

        public void Start()
        {
            try
            {
                // If anything in this block throws, the error is reported and the gesture
                // detectors stay unset, so OnTouchEvent's null-conditional calls ignore touches.
                // If Open itself fails, Camera keeps its previous value.
                Camera = Camera.Open(CAMERA_ID);

                Camera.Parameters cameraParameters = Camera.GetParameters();
                SupportedPreviewSizes = cameraParameters.SupportedPreviewSizes;
                SupportedPictureSizes = cameraParameters.SupportedPictureSizes;

                if (cameraParameters.IsZoomSupported)
                {
                    // The first and last ratios, divided by 100, bound the pinch range; for
                    // example, ratios from 100 to 400 give 1.0 to 4.0.
                    CameraZoomRatios = cameraParameters.ZoomRatios.Select(x => (int)x).ToList();
                    MinZoomFactor = CameraZoomRatios.First() / 100f;
                    MaxZoomFactor = CameraZoomRatios.Last() / 100f;
                }

                ZoomGestureDetector = new ScaleGestureDetector(Context, new CameraZoomGestureListener(this));
                TapGestureDetector = new GestureDetector(Context, new CameraGestureListener(this));
            }
            catch (Exception exc)
            {
                CalbedexUtil.ReportError(exc);
            }
        }

        public void Stop()
        {
            if (Camera != null)
            {
                Camera.StopPreview();
                Camera.Release();
                Camera = null;
            }
        }

        public void OnPreviewFrameReady(FastJavaByteArray e)
        {
            PreviewFrameReady?.Invoke(this, e);
        }
        #endregion

        #region Touch

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Both detectors see every event. Returning true claims the gesture, because a view
            // that declines the down event receives no further moves.
            TapGestureDetector?.OnTouchEvent(e);
            ZoomGestureDetector?.OnTouchEvent(e);

            return true;
        }

        public void OnZoom(float scaleFactor)
        {
            try
            {
                Camera.Parameters cameraParameters = Camera.GetParameters();

                if (!cameraParameters.IsZoomSupported)
                    return;

                float newZoomFactor = Math.Max(Math.Min(CurrentZoomFactor * scaleFactor, MaxZoomFactor), MinZoomFactor);
                int desiredZoomRatio = (int)(newZoomFactor * 100);
                // Snaps the clamped factor to the nearest supported ratio. Example with ratios
                // 100, 110 and 120: a factor of 1.0 times a scale of 1.15 gives a desired ratio of
                // 115. Both 110 and 120 are 5 away, and the fold keeps the later one on ties, so
                // 120 is chosen. Zoom then becomes index 2 and ZoomChanged reports 1.2, while
                // CurrentZoomFactor keeps 1.15.
                int targetZoomRatio = CameraZoomRatios.Aggregate((x, y) => Math.Abs(x - desiredZoomRatio) < Math.Abs(y - desiredZoomRatio) ? x : y);
                int targetZoomIndex = CameraZoomRatios.IndexOf(targetZoomRatio);

                CurrentZoomFactor = newZoomFactor;
                cameraParameters.Zoom = targetZoomIndex;
                Camera.SetParameters(cameraParameters);

                ZoomChanged?.Invoke(this, targetZoomRatio / 100f);
            }
            catch (Exception exc)
            {
                Android.Util.Log.Debug(TAG, "Error camera zoom: " + exc.Message);
            }
        }

        public void OnFocus(MotionEvent e)
        {
            try
            {
                Camera.Parameters cameraParameters = Camera.GetParameters();
                if (cameraParameters.SupportedFocusModes.Contains(Camera.Parameters.FocusModeAuto))
                    cameraParameters.FocusMode = Camera.Parameters.FocusModeAuto;

                // Focus areas are set only where the device accepts at least one. The tap area
                // gets weight 1000, the highest the API allows.
                if (cameraParameters.MaxNumFocusAreas > 0)
                {
                    Rect focusAreaRect = CalculateTapArea(e.GetX(), e.GetY(), 1f);
                    List<Camera.Area> camFocusAreaList = new List<Camera.Area>();
                    camFocusAreaList.Add(new Camera.Area(focusAreaRect, 1000));
                    cameraParameters.FocusAreas = camFocusAreaList;
                }

                // Any running focus is cancelled before the new parameters apply, and then the
                // preview is restarted. AutoFocus then reports to OnAutoFocus, which restores
                // continuous focus.
                Camera.CancelAutoFocus();
                Camera.SetParameters(cameraParameters);
                Camera.StartPreview();
                Camera.AutoFocus(this);
            }
            catch (Exception exc)
            {
                Android.Util.Log.Debug(TAG, "Error camera onfocus: " + exc.Message);
            }
        }

        /// <summary>
        /// Runs when a tap-triggered focus completes, whether or not it succeeded, and returns to
        /// continuous-picture mode with the tap areas cleared. When continuous mode is already set,
        /// nothing changes.
        /// </summary>
        public void OnAutoFocus(bool success, Camera camera)
        {
            // Workaround: unlock the focus on single touch to do it manually later
            try
            {
                if (camera.GetParameters().FocusMode != Camera.Parameters.FocusModeContinuousPicture)
                {
                    Camera.Parameters p = camera.GetParameters();
                    if (p.SupportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousPicture))
                        p.FocusMode = Camera.Parameters.FocusModeContinuousPicture;

                    if (p.MaxNumFocusAreas > 0)
                        p.FocusAreas = null;

                    camera.SetParameters(p);
                    camera.StartPreview();
                }
            }
            catch (Exception exc)
            {
                Android.Util.Log.Debug(TAG, "Error camera OnAutoFocus: " + exc.Message);
            }
        }

        /// <summary>
        /// Turns a tap in view pixels into a focus rectangle in the camera's focus coordinates,
        /// which run from -1000 to 1000 across the preview with 0 at its centre. The square around
        /// the tap is clamped inside the view and then mapped through the inverse of rotate, scale
        /// by size/2000 and translate to centre. Example with rotation 0, a 1080 by 1920 view, a
        /// 200-pixel area and a tap at the centre: the square from 440,860 to 640,1060 maps to
        /// about -185,-104 to 185,104.
        /// </summary>
        private Rect CalculateTapArea(float x, float y, float coefficient)
        {
            int areaSize = (int)(FocusAreaSize * coefficient);

            int left = clamp((int)x - areaSize / 2, 0, Width - areaSize);
            int top = clamp((int)y - areaSize / 2, 0, Height - areaSize);

            RectF rectF = new RectF(left, top, left + areaSize, top + areaSize);
            Matrix matrix = new Matrix();
            matrix.PostRotate(LastCameraDisplayOrientationDegree);
            matrix.PostScale(Width / 2000f, Height / 2000f);
            matrix.PostTranslate(Width / 2f, Height / 2f);
            Matrix inverse = new Matrix();
            matrix.Invert(inverse);
            inverse.MapRect(rectF);

            return new Rect((int)Math.Round(rectF.Left), (int)Math.Round(rectF.Top), (int)Math.Round(rectF.Right), (int)Math.Round(rectF.Bottom));
        }

        private int clamp(int x, int min, int max)
        {
            if (x > max)
            {
                return max;
            }
            if (x < min)
            {
                return min;
            }
            return x;
        }
        #endregion

        #region Toggle flash

        public void ToggleFlash()
        {
            try
            {
                string flashOnValue = IsQRScanner ? Camera.Parameters.FlashModeTorch : Camera.Parameters.FlashModeOn;
                Camera.Parameters cameraParameters = Camera?.GetParameters();
                // Toggles only when the on value is supported, and any mode other than off, auto
                // included, switches to off. Errors are swallowed, which leaves the flash as it
                // was.
                if (cameraParameters?.SupportedFlashModes?.Contains(flashOnValue) == true)
                {
                    cameraParameters.FlashMode = cameraParameters.FlashMode == Camera.Parameters.FlashModeOff ? flashOnValue : Camera.Parameters.FlashModeOff;
                    Camera.SetParameters(cameraParameters);
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Events

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            if (Camera == null)
            {
                Start();
            }
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            Stop();
        }

        /// <summary>
        /// Rebuilds the preview on each surface change in this order: stop, set format, frame rate,
        /// focus and sizes, rotate, attach the surface, queue scanner buffers, start, and finally
        /// attach the frame listener.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, Format format, int w, int h)
        {
            Android.Util.Log.Error(TAG, $"surfaceChanged => w={w}, h={h}");
            
            // Stop preview before making changes
            if (Holder.Surface == null)
            {
                return;
            }
            try
            {
                Camera.StopPreview();
            }
            catch (Exception)
            {
                // ignore: tried to stop a non-existent preview
            }

            // set preview size and make any resize, rotate or
            // reformatting changes here
            try
            {
                var parameters = Camera.GetParameters();
                parameters.PreviewFormat = ImageFormatType.Nv21;

                //fetch the highest frame rate in the supported fps range
                if (IsQRScanner)
                {
                    // Keeps whichever range has a higher maximum and a minimum no higher than the
                    // current best; values are frames per second times 1000. Example: from
                    // 15000–15000, 7000–30000 and 30000–30000 it picks 7000–30000, because the
                    // last range's minimum exceeds 7000.
                    int[] bestRange = parameters.SupportedPreviewFpsRange.FirstOrDefault();
                    if (bestRange != null)
                    {
                        foreach (var range in parameters.SupportedPreviewFpsRange)
                        {
                            if (range[0] <= bestRange[0] && range[1] > bestRange[1])
                                bestRange = range;
                        }
                        parameters.SetPreviewFpsRange(bestRange[0], bestRange[1]);
                    }
                }

                if (parameters.SupportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousPicture))
                    parameters.FocusMode = Camera.Parameters.FocusModeContinuousPicture;

                // Photo mode relies on OnMeasure having already computed both optimal sizes.
                if (!IsQRScanner)
                {
                    parameters.SetPreviewSize(OptimalPreviewSize.Width, OptimalPreviewSize.Height);
                    parameters.SetPictureSize(OptimalPictureSize.Width, OptimalPictureSize.Height);
                }

                LastCameraDisplayOrientationDegree = GetCameraAngle();
                Camera.SetDisplayOrientation(LastCameraDisplayOrientationDegree);

                //Finalize parameters and configure
                Camera.SetParameters(parameters);
                Camera.SetPreviewDisplay(Holder);

                //If using the QR Scanner, prepare parameters to use Fast Jave Byte Array, which is much more memory efficient
                if (IsQRScanner)
                {
                    // Each buffer holds one frame, and NV21 uses 12 bits per pixel, so a 640 by
                    // 480 preview needs 460800 bytes. Five buffers are queued so the camera can
                    // fill new frames while earlier ones are processed, and the frame listener
                    // re-queues each buffer after use.
                    var size = parameters.PreviewSize;
                    var bitsPerPixel = Android.Graphics.ImageFormat.GetBitsPerPixel(parameters.PreviewFormat);
                    int bytesUsed = ((size.Width * size.Height) * bitsPerPixel / 8);

                    for (uint i=0;i<5;i++)
                        using (FastJavaByteArray buffer = new FastJavaByteArray(bytesUsed))
                            Camera.AddCallbackBuffer(buffer);

                }

                Camera.StartPreview();

                //Connect the frame listener to the Callback
                if (IsQRScanner)
                    Camera.SetNonMarshalingPreviewCallback(FrameListener);
            }
            catch (Exception exc)
            {
                Android.Util.Log.Debug(TAG, $"Error starting camera preview: {exc.Message}");
            }
        }

        /// <summary>
        /// Subtracts the display rotation from the sensor's mounting angle and wraps the result
        /// into 0–359. Example: a sensor mounted at 90 gives 90 at rotation 0, 0 at rotation 90 and
        /// 180 at rotation 270.
        /// </summary>
        private int GetCameraAngle()
        {
            int degrees;
            switch (Utils.GetDeviceOrientation())
            {
                case SurfaceOrientation.Rotation0:
                    degrees = 0;
                    break;
                case SurfaceOrientation.Rotation90:
                    degrees = 90;
                    break;
                case SurfaceOrientation.Rotation180:
                    degrees = 180;
                    break;
                case SurfaceOrientation.Rotation270:
                    degrees = 270;
                    break;
                default:
                    degrees = 0;
                    break;
            }

            Camera.CameraInfo cameraInfo = new Camera.CameraInfo();
            Camera.GetCameraInfo(CAMERA_ID, cameraInfo);
            int result = (cameraInfo.Orientation - degrees + 360) % 360;

            return result;
        }
        #endregion

        #region Image

        /// <summary>
        /// In photo mode, measuring also picks the preview and picture sizes, then sizes the view
        /// to the preview's aspect ratio along the shorter side. Example: a 1080 by 1920 area with
        /// a 1920 by 1080 preview gives a ratio of about 1.78, so the view measures 1080 by 1920.
        /// In landscape the height is kept and the width becomes ratio times height.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = ResolveSize(this.SuggestedMinimumWidth, widthMeasureSpec);
            int height = ResolveSize(this.SuggestedMinimumHeight, heightMeasureSpec);

            if (IsQRScanner)
            {
                SetMeasuredDimension(width, height);
                return;
            }

            if (SupportedPreviewSizes != null)
            {
                OptimalPreviewSize = GetOptimalPreviewSize(width, height);
            }

            if (SupportedPictureSizes != null)
            {
                OptimalPictureSize = GetOptimalPictureSize(width, height);
            }

            if (OptimalPreviewSize == null)
            {
                SetMeasuredDimension(width, height);
                return;
            }

            int finalW;
            int finalH;
            float ratio = OptimalPreviewSize.Width / (float)OptimalPreviewSize.Height;

            if (width < height)
            {
                finalW = width;
                finalH = (int)(ratio * width);
            }
            else
            {
                finalH = height;
                finalW = (int)(ratio * height);
            }

            SetMeasuredDimension(finalW, finalH);
        }

        /// <summary>
        /// Starting from the widest size as a fallback, picks the size closest to square among
        /// those at least as large as the view's shorter side on both edges; the first of equally
        /// close sizes wins. Example with a shorter side of 1080: 1920x1080 and 1440x1080 qualify,
        /// 1280x720 is too small, and 1440x1080 wins with a ratio of 1.33. Returns null only if the
        /// device lists no sizes.
        /// </summary>
        private Camera.Size GetOptimalPreviewSize(int reqWidth, int reqHeight)
        {
            int sideLength = Math.Min(reqWidth, reqHeight);
            float ratio = 1;

            float min = float.MaxValue;
            Camera.Size optimalSize = SupportedPreviewSizes.OrderByDescending(x => x.Width).FirstOrDefault();

            IEnumerable<Camera.Size> sizes = SupportedPreviewSizes.Where(size => size.Width >= sideLength && size.Height >= sideLength);
            foreach (var size in sizes)
            {
                float sizeRatio = size.Width / (float)size.Height;
                float newMin = Math.Abs(ratio - sizeRatio);
                if (newMin < min)
                {
                    min = newMin;
                    optimalSize = size;
                }
            }

            return optimalSize;
        }

        /// <summary>
        /// Keeps picture sizes whose height-to-width ratio is within 0.01 of the chosen preview's,
        /// so the photo keeps the preview's proportions, and returns null when none match. Example:
        /// a 1440x1080 preview has a ratio of 0.75, so 4000x3000 and 2048x1536 qualify but
        /// 4000x2250 does not.
        /// </summary>
        private Camera.Size GetOptimalPictureSize(int reqWidth, int reqHeight)
        {
            Camera.Size previewSize = GetOptimalPreviewSize(reqWidth, reqHeight);
            float previewSizeRatio = previewSize.Height / (float)previewSize.Width;
            List<Camera.Size> suitableSizes = SupportedPictureSizes.Where(x => Math.Abs((x.Height / (float)x.Width) - previewSizeRatio) < 0.01).ToList();

            //Generally speaking for a square we want the size that is just larger than our desired image size. However
            //on weaker devices, we could run into performance issues, so we fallback to the largest size on our list if something
            //smaller isnt available
            Camera.Size minSize = suitableSizes.Where(x => x.Width >= PhotoFileConfiguration.QuadraticPhotoSideLength).OrderBy(x => x.Width).FirstOrDefault();
            Camera.Size fallbackSize = suitableSizes.OrderByDescending(x => x.Width).FirstOrDefault();
            return minSize ?? fallbackSize;
        }
        #endregion

        #region Picture
        /// <summary>
        /// Failure is reported as PhotoSaved with null, both when a capture is already running and
        /// when the camera call throws. On success, OnPictureTaken delivers the result.
        /// </summary>
        public void TakePicture(Action screenFlash)
        {
            if (IsCameraBusy)
            {
                InvokePhotoCancelled();
                return;
            }

            try
            {
                screenFlash?.Invoke();

                IsCameraBusy = true;
                Camera.TakePicture(null, null, this);
            }
            catch
            {
                IsCameraBusy = false;
                InvokePhotoCancelled();
            }
        }

        /// <summary>
        /// Decoding, squaring, saving and the PhotoSaved event run on a background task, so
        /// handlers are called off the camera callback thread. The preview restarts and the busy
        /// flag clears at once, before that work finishes, so another capture can start in the
        /// meantime.
        /// </summary>
        public void OnPictureTaken(byte[] data, Camera camera)
        {
            Task.Run(() =>
            {
                try
                {
                    Bitmap bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                    Bitmap squaredBitmap = GetSquaredBitmap(bitmap);
                    PhotoFile photo = PhotoUtils.CreatePhotoFile(squaredBitmap, Common.Utilities.FileType.JPEG, true);
                    InvokePhotoSaved(photo);
                    if (PhotoUtil.AutoSaveToAlbumEnabled)
                    {
                        PhotoUtils.SaveToAlbum(photo, null, null);
                    }
                }
                catch (Exception exc)
                {
                    InvokePhotoCancelled();
                    CalbedexUtil.ReportError(exc);
                }
            });
            camera?.StartPreview();

            IsCameraBusy = false;
        }

        /// <summary>
        /// Crops the centre square of the JPEG, scales it to the configured side length and rotates
        /// it about the centre by the same angle GetCameraAngle gives the preview.
        /// </summary>
        private Bitmap GetSquaredBitmap(Bitmap bitmap)
        {
            int cameraAngle = GetCameraAngle();
            Rect rect = ComputeBounds(bitmap.Width, bitmap.Height);
            int sideLength = PhotoFileConfiguration.QuadraticPhotoSideLength;
            
            Bitmap mutableBitmap = Bitmap.CreateBitmap(sideLength, sideLength, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(mutableBitmap);

            int save = canvas.Save();
            canvas.Rotate(cameraAngle, canvas.Width / 2f, canvas.Height / 2f);
            canvas.DrawBitmap(bitmap, rect, new Rect(0, 0, sideLength, sideLength), null);
            canvas.RestoreToCount(save);

            return mutableBitmap;
        }

        /// <summary>
        /// Trims equal amounts from both ends of the width, so it assumes a landscape buffer.
        /// Example: a 4000 by 3000 picture gives a delta of 500 and the square from 500,0 to
        /// 3500,3000.
        /// </summary>
        private Rect ComputeBounds(int w, int h)
        {
            int delta = Math.Abs(w - h) / 2;

            return new Rect(delta, 0, w - delta, h);
        }
        #endregion

        #region Helper methods for deliveringresult

        private void InvokePhotoSaved(PhotoFile photo)
        {
            PhotoSaved?.Invoke(this, photo);
        }

        private void InvokePhotoCancelled()
        {
            InvokePhotoSaved(null);
        }
        #endregion
    }
}
