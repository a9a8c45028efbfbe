// Stand-in for Android.Hardware.Camera, Android.Hardware.Camera2, Android.Media and Android.Opengl of Mono.Android: the stand-in device has no camera and no GL surface; EXIF tags are read with MetadataExtractor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Views;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace Android.Hardware
{
    /// <summary>The stand-in device has no camera: Open fails as it does on a device whose camera can't be reached.</summary>
    public sealed class Camera : Java.Lang.Object
    {
        Camera() { }

        public static int NumberOfCameras => 0;

        public static Camera Open(int cameraId) => throw new Java.Lang.RuntimeException("Fail to connect to camera service");

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) => throw new Java.Lang.RuntimeException("Unknown camera ID");

        public Parameters GetParameters() => throw new Java.Lang.RuntimeException("Camera is being used after Camera.release() was called");
        public void SetParameters(Parameters @params) { }
        public void StartPreview() { }
        public void StopPreview() { }
        public void Release() { }
        public void CancelAutoFocus() { }
        public void AutoFocus(IAutoFocusCallback cb) { }
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg) { }
        public void SetDisplayOrientation(int degrees) { }
        public void SetPreviewDisplay(ISurfaceHolder holder) { }
        public void AddCallbackBuffer(byte[] callbackBuffer) { }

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

            Parameters() { }

            public IList<Size> SupportedPreviewSizes { get; } = new List<Size>();
            public IList<Size> SupportedPictureSizes { get; } = new List<Size>();
            public IList<string> SupportedFocusModes { get; } = new List<string>();
            public IList<string> SupportedFlashModes { get; } = new List<string>();
            public IList<int[]> SupportedPreviewFpsRange { get; } = new List<int[]>();
            public IList<int> ZoomRatios { get; } = new List<int>();
            public bool IsZoomSupported { get; }
            public int Zoom { get; set; }
            public string FocusMode { get; set; }
            public string FlashMode { get; set; }
            public int MaxNumFocusAreas { get; }
            public IList<Area> FocusAreas { get; set; }
            public ImageFormatType PreviewFormat { get; set; }
            public Size PreviewSize { get; private set; }
            public Size PictureSize { get; private set; }

            public void SetPreviewSize(int width, int height) => PreviewSize = new Size(width, height);
            public void SetPictureSize(int width, int height) => PictureSize = new Size(width, height);
            public void SetPreviewFpsRange(int min, int max) { }
        }
    }
}

namespace Android.Hardware.Camera2
{
    public class CameraManager : Java.Lang.Object
    {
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
