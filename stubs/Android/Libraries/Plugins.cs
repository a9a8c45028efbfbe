// Stand-in for the ApxLabs.FastAndroidCamera and Plugin.CurrentActivity libraries 002 uses.
using System;
using System.Runtime.InteropServices;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;

namespace ApxLabs.FastAndroidCamera
{
    public interface INonMarshalingPreviewCallback
    {
        void OnPreviewFrame(IntPtr data, Android.Hardware.Camera camera);
    }

    // A camera frame buffer; the camera hands a frame over as the handle of the buffer it filled.
    public sealed class FastJavaByteArray : Java.Lang.Object
    {
        public FastJavaByteArray(int length)
        {
            // A managed array backs the buffer, while the library allocates a Java array.
            Bytes = new byte[length];
        }

        public FastJavaByteArray(IntPtr handle, bool transfer) : base(handle, Android.Runtime.JniHandleOwnership.DoNotTransfer)
        {
            // Reads the handle as a GCHandle to that managed array, while the library takes it as
            // a JNI reference.
            Bytes = (byte[])GCHandle.FromIntPtr(handle).Target;
        }

        internal byte[] Bytes { get; }
        public int Count => Bytes.Length;
        public byte this[int index] { get => Bytes[index]; set => Bytes[index] = value; }
    }

    public static class CameraExtensions
    {
        public static void AddCallbackBuffer(this Android.Hardware.Camera camera, FastJavaByteArray callbackBuffer) => camera.AddCallbackBuffer(callbackBuffer.Bytes);

        public static void SetNonMarshalingPreviewCallback(this Android.Hardware.Camera camera, INonMarshalingPreviewCallback callback) => camera.PreviewCallback = callback;
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        /// <summary>After Init it follows the activity on the screen, as the plug-in's lifecycle callbacks do.</summary>
        sealed class CurrentActivity : ICurrentActivity
        {
            Activity activity;
            bool tracking;

            public Activity Activity
            {
                get => tracking ? AndroidHost.Current?.Activity ?? activity : activity;
                set => activity = value;
            }

            public Context AppContext => Application.Context;

            public void Init(Activity activity, Bundle bundle)
            {
                this.activity = activity;
                tracking = true;
            }
        }
    }
}
