// Stand-in for Android.Hardware.Camera, Android.Hardware.Camera2, Android.Media and Android.Opengl of Mono.Android: the device's back camera sees
// what the phone points it at (AndroidHost.PointCamera: a picture or a QR code), delivers NV21 preview frames of it and takes JPEG pictures of
// it; the device has no GL surface; EXIF tags are read with MetadataExtractor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Views;
using ApxLabs.FastAndroidCamera;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using SkiaSharp;

namespace Android.Hardware
{
    // The sensor lies across the upright phone (orientation 90): its pictures and frames show the scene turned a quarter to the left. Its
    // callbacks come on the looper of the thread that opened it: preview frames (ten a second, each in a callback buffer the app added) while
    // the preview runs, and the JPEG of a picture taken.
    public sealed class Camera : Java.Lang.Object
    {
        readonly Parameters parameters = new Parameters();
        readonly Queue<byte[]> buffers = new Queue<byte[]>();
        readonly Handler handler = new Handler(Looper.MyLooper() ?? Looper.MainLooper);
        bool released;
        int previews, preview;

        Camera() { }

        internal INonMarshalingPreviewCallback PreviewCallback { get; set; }

        public static Camera Open(int cameraId)
        {
            var host = AndroidHost.Current;
            if (cameraId != 0 || host.CameraInUse || host.CheckPermission("android.permission.CAMERA") == Permission.Denied)
                throw new Java.Lang.RuntimeException("Fail to connect to camera service");
            host.CameraInUse = true;
            return new Camera();
        }

        /// <summary>
        /// Only Orientation is set here, and it is 90 for any id. Android fills Facing as well, for
        /// the camera asked about.
        /// </summary>
        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) => cameraInfo.Orientation = 90;

        public Parameters GetParameters() => released ? throw new Java.Lang.RuntimeException("Camera is being used after Camera.release() was called") : parameters;
        /// <summary>
        /// Nothing is copied or checked here. GetParameters hands out the camera's own Parameters,
        /// so edits take effect at once, and unsupported sizes or modes are never refused. On
        /// Android, GetParameters returns a copy that SetParameters applies, and SetParameters
        /// throws RuntimeException on values the camera rejects.
        /// </summary>
        public void SetParameters(Parameters @params) { }
        public void CancelAutoFocus() { }
        /// <summary>
        /// Focus always succeeds here, reported on the camera's looper, whereas a device can report
        /// false.
        /// </summary>
        public void AutoFocus(IAutoFocusCallback cb) => handler.Post(() => cb.OnAutoFocus(true, this));
        public void SetDisplayOrientation(int degrees) { }
        public void SetPreviewDisplay(ISurfaceHolder holder) { }

        public void StartPreview()
        {
            if (released || preview != 0)
                return;
            int current = preview = ++previews;
            handler.Post(() => DeliverFrames(current));
        }

        public void StopPreview() => preview = 0;

        public void Release()
        {
            if (released)
                return;
            StopPreview();
            released = true;
            AndroidHost.Current.CameraInUse = false;
            AndroidHost.Current.CameraScene = null;
        }

        public void AddCallbackBuffer(byte[] callbackBuffer) => buffers.Enqueue(callbackBuffer);

        // As on a device, taking a picture stops the preview.
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
        {
            if (preview == 0)
                throw new Java.Lang.RuntimeException("takePicture failed");
            StopPreview();
            var size = parameters.PictureSize;
            Task.Run(() =>
            {
                byte[] picture;
                using (var seen = See(size.Width, size.Height))
                using (var data = seen.Encode(SKEncodedImageFormat.Jpeg, 95))
                    picture = data.ToArray();
                handler.Post(() =>
                {
                    // The raw callback is never called here. Android calls it after the shutter,
                    // with null data when no raw image is kept.
                    shutter?.OnShutter();
                    jpeg?.OnPictureTaken(picture, this);
                });
            });
        }

        // What the sensor sees at the size given: the scene, upright and fitted into the middle of a white field, turned a quarter to the left.
        static SKBitmap See(int width, int height)
        {
            var seen = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(seen))
            {
                canvas.Clear(SKColors.White);
                var scene = AndroidHost.Current?.CameraScene;
                if (scene == null)
                    return seen;
                canvas.Translate(0, height);
                canvas.RotateDegrees(-90);
                float scale = Math.Min((float)height / scene.Width, (float)width / scene.Height);
                var fitted = SKRect.Create((height - scene.Width * scale) / 2, (width - scene.Height * scale) / 2, scene.Width * scale, scene.Height * scale);
                using (var image = SKImage.FromBitmap(scene.Native))
                    canvas.DrawImage(image, fitted, Bitmap.Sampling(true));
            }
            return seen;
        }

        void DeliverFrames(int current)
        {
            if (preview != current)
                return;
            handler.PostDelayed(() => DeliverFrames(current), 100);
            if (PreviewCallback == null || buffers.Count == 0)
                return;
            var buffer = buffers.Dequeue();
            var size = parameters.PreviewSize;
            using (var seen = See(size.Width, size.Height))
                Nv21(seen, buffer);
            var handle = GCHandle.Alloc(buffer);
            try
            {
                PreviewCallback.OnPreviewFrame(GCHandle.ToIntPtr(handle), this);
            }
            finally
            {
                handle.Free();
            }
        }

        // NV21: the luminance of each pixel, then V and U of each 2x2 block (BT.601, full range).
        static void Nv21(SKBitmap picture, byte[] buffer)
        {
            int width = picture.Width, height = picture.Height;
            if (buffer.Length < width * height * 3 / 2)
                return;
            var pixels = picture.Bytes;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 4, r = pixels[i], g = pixels[i + 1], b = pixels[i + 2];
                    buffer[y * width + x] = (byte)((299 * r + 587 * g + 114 * b) / 1000);
                    if (x % 2 == 0 && y % 2 == 0)
                    {
                        int uv = width * height + y / 2 * width + x;
                        buffer[uv] = (byte)Math.Clamp(128 + (500 * r - 419 * g - 81 * b) / 1000, 0, 255);
                        buffer[uv + 1] = (byte)Math.Clamp(128 + (-169 * r - 331 * g + 500 * b) / 1000, 0, 255);
                    }
                }
        }

        public interface IAutoFocusCallback
        {
            void OnAutoFocus(bool success, Camera camera);
        }

        public interface IPictureCallback
        {
            void OnPictureTaken(byte[] data, Camera camera);
        }

        public interface IShutterCallback
        {
            void OnShutter();
        }

        public class CameraInfo : Java.Lang.Object
        {
            public int Facing { get; set; }
            public int Orientation { get; set; }
        }

        public class Size : Java.Lang.Object
        {
            public Size(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class Area : Java.Lang.Object
        {
            public Area(Rect rect, int weight)
            {
                Rect = rect;
                Weight = weight;
            }

            public Rect Rect { get; set; }
            public int Weight { get; set; }
        }

        public class Parameters : Java.Lang.Object
        {
            public const string FlashModeOff = "off";
            public const string FlashModeOn = "on";
            public const string FlashModeTorch = "torch";
            public const string FocusModeAuto = "auto";
            public const string FocusModeContinuousPicture = "continuous-picture";

            internal Parameters() { }

            public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(640, 480), new Size(1280, 960) };
            public IList<Size> SupportedPictureSizes { get; } = new List<Size> { new Size(1280, 960), new Size(2560, 1920) };
            public IList<string> SupportedFocusModes { get; } = new List<string> { FocusModeAuto, FocusModeContinuousPicture };
            public IList<string> SupportedFlashModes { get; } = new List<string> { FlashModeOff, FlashModeOn, FlashModeTorch };
            public IList<int[]> SupportedPreviewFpsRange { get; } = new List<int[]> { new[] { 15000, 30000 } };
            public IList<int> ZoomRatios { get; } = new List<int>();
            public bool IsZoomSupported { get; }
            public int Zoom { get; set; }
            public string FocusMode { get; set; } = FocusModeAuto;
            public string FlashMode { get; set; } = FlashModeOff;
            public int MaxNumFocusAreas { get; }
            public IList<Area> FocusAreas { get; set; }
            public ImageFormatType PreviewFormat { get; set; } = ImageFormatType.Nv21;
            public Size PreviewSize { get; private set; } = new Size(640, 480);
            public Size PictureSize { get; private set; } = new Size(2560, 1920);

            public void SetPreviewSize(int width, int height) => PreviewSize = new Size(width, height);
            public void SetPictureSize(int width, int height) => PictureSize = new Size(width, height);
            /// <summary>
            /// The range is ignored here, and frames always come every 100 ms. Android runs the
            /// preview within the range set.
            /// </summary>
            public void SetPreviewFpsRange(int min, int max) { }
        }
    }
}

namespace Android.Hardware.Camera2
{
    public class CameraManager : Java.Lang.Object
    {
        /// <summary>
        /// The list is empty here, though the camera above opens with id 0. On a device with a
        /// camera, Android lists its id.
        /// </summary>
        public string[] GetCameraIdList() => new string[0];
    }
}

namespace Android.Media
{
    public abstract class Image : Java.Lang.Object
    {
        public abstract int Width { get; }
        public abstract int Height { get; }
    }

    /// <summary>The EXIF tags of a JPEG, in Android's text form.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagDatetime = "DateTime";
        public const string TagDatetimeOriginal = "DateTimeOriginal";
        public const string TagOrientation = "Orientation";
        public const int OrientationNormal = 1;
        public const int OrientationRotate180 = 3;
        public const int OrientationRotate90 = 6;
        public const int OrientationRotate270 = 8;

        readonly Dictionary<string, string> tags = new Dictionary<string, string>();

        public ExifInterface(string filename) : this(File.OpenRead(filename), true) { }

        public ExifInterface(Stream inputStream) : this(inputStream, false) { }

        ExifInterface(Stream stream, bool dispose)
        {
            try
            {
                IReadOnlyList<MetadataExtractor.Directory> directories;
                try
                {
                    directories = ImageMetadataReader.ReadMetadata(stream);
                }
                catch (ImageProcessingException)
                {
                    return;
                }
                // Only these three tags are read here. Android's ExifInterface reads every tag it
                // knows.
                foreach (var (name, type, tag) in new[]
                {
                    (TagDatetime, typeof(ExifIfd0Directory), ExifDirectoryBase.TagDateTime),
                    (TagOrientation, typeof(ExifIfd0Directory), ExifDirectoryBase.TagOrientation),
                    (TagDatetimeOriginal, typeof(ExifSubIfdDirectory), ExifDirectoryBase.TagDateTimeOriginal),
                })
                {
                    var directory = directories.FirstOrDefault(d => d.GetType() == type);
                    if (directory != null && directory.ContainsTag(tag))
                        tags[name] = directory.GetString(tag);
                }
            }
            finally
            {
                if (dispose)
                    stream.Dispose();
            }
        }

        public string GetAttribute(string tag) => tags.TryGetValue(tag, out var v) ? v : null;

        public int GetAttributeInt(string tag, int defaultValue) => int.TryParse(GetAttribute(tag), out var v) ? v : defaultValue;
    }
}

namespace Android.Opengl
{
    /// <summary>The stand-in has no GL: the surface is never created, so the renderer is never called.</summary>
    public class GLSurfaceView : SurfaceView
    {
        public const int RenderModeContinuously = 1;
        public const int RenderModeWhenDirty = 0;

        public GLSurfaceView(Android.Content.Context context) : base(context) { }

        public GLSurfaceView(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public int RenderMode { get; set; } = RenderModeContinuously;
        public bool PreserveEGLContextOnPause { get; set; }

        public void SetEGLContextClientVersion(int version) { }
        public void SetEGLConfigChooser(int redSize, int greenSize, int blueSize, int alphaSize, int depthSize, int stencilSize) { }
        public void SetRenderer(IRenderer renderer) { }
        public void RequestRender() { }
        public void QueueEvent(Action r) { }
        public void OnPause() { }
        public void OnResume() { }

        public interface IRenderer
        {
            void OnDrawFrame(Javax.Microedition.Khronos.Opengles.IGL10 gl);
            void OnSurfaceChanged(Javax.Microedition.Khronos.Opengles.IGL10 gl, int width, int height);
            void OnSurfaceCreated(Javax.Microedition.Khronos.Opengles.IGL10 gl, Javax.Microedition.Khronos.Egl.EGLConfig config);
        }
    }

    public class GLUtils : Java.Lang.Object
    {
        public static void TexImage2D(int target, int level, Bitmap bitmap, int border) { }
    }
}

namespace Javax.Microedition.Khronos.Opengles
{
    public interface IGL10 { }
}

namespace Javax.Microedition.Khronos.Egl
{
    public class EGLConfig : Java.Lang.Object { }
}
