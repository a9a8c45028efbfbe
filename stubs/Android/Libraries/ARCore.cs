// Stand-in for Google ARCore's Xamarin binding (Google.AR.Core, Google.AR.Core.Exceptions): the stand-in device supports ARCore and has it
// installed. A session runs without real tracking: while resumed it holds the device's camera (AndroidHost.CameraInUse) and each Update gives
// a frame whose camera is tracking and stays at the session's origin (Pose.Identity), with no feature points and no planes.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Host;

namespace Google.AR.Core
{
    public class ArCoreApk : Java.Lang.Object
    {
        public static ArCoreApk Instance { get; } = new ArCoreApk();

        public Availability CheckAvailability(Context context) => Availability.SupportedInstalled;

        public InstallStatus RequestInstall(Activity activity, bool userRequestedInstall) => InstallStatus.Installed;

        public sealed class Availability : Java.Lang.Object
        {
            Availability(bool transient, bool supported)
            {
                IsTransient = transient;
                IsSupported = supported;
            }

            public bool IsTransient { get; }
            public bool IsSupported { get; }
            public bool IsUnsupported => !IsTransient && !IsSupported;

            public static Availability SupportedInstalled { get; } = new Availability(false, true);
        }

        public sealed class InstallStatus : Java.Lang.Object
        {
            InstallStatus() { }

            public static InstallStatus Installed { get; } = new InstallStatus();
            public static InstallStatus InstallRequested { get; } = new InstallStatus();
        }
    }

    public class Session : Java.Lang.Object
    {
        bool resumed;

        public Session(Context context) { }

        public void Configure(Config config) { }

        /// <summary>
        /// Resume never fails here, even when the camera is already in use. ARCore throws
        /// CameraNotAvailableException when it cannot open the camera.
        /// </summary>
        public void Resume()
        {
            resumed = true;
            AndroidHost.Current.CameraInUse = true;
        }

        public void Pause()
        {
            if (resumed)
                AndroidHost.Current.CameraInUse = false;
            resumed = false;
        }

        public void SetCameraTextureName(int textureId) { }

        public Frame Update() => resumed ? new Frame() : throw new Exceptions.SessionPausedException();

        public ICollection<ITrackable> GetAllTrackables(Java.Lang.Class filterType) => new List<ITrackable>();

        protected override void Dispose(bool disposing)
        {
            Pause();
            base.Dispose(disposing);
        }
    }

    public class Config : Java.Lang.Object
    {
        public Config(Session session) { }

        public void SetUpdateMode(UpdateMode mode) { }
        public void SetPlaneFindingMode(PlaneFindingMode mode) { }
        public void SetLightEstimationMode(LightEstimationMode mode) { }
        public void SetCloudAnchorMode(CloudAnchorMode mode) { }

        public sealed class UpdateMode : Java.Lang.Object
        {
            UpdateMode() { }
            public static UpdateMode Blocking { get; } = new UpdateMode();
            public static UpdateMode LatestCameraImage { get; } = new UpdateMode();
        }

        public sealed class PlaneFindingMode : Java.Lang.Object
        {
            PlaneFindingMode() { }
            public static PlaneFindingMode Disabled { get; } = new PlaneFindingMode();
            public static PlaneFindingMode Horizontal { get; } = new PlaneFindingMode();
            public static PlaneFindingMode HorizontalAndVertical { get; } = new PlaneFindingMode();
            public static PlaneFindingMode Vertical { get; } = new PlaneFindingMode();
        }

        public sealed class LightEstimationMode : Java.Lang.Object
        {
            LightEstimationMode() { }
            public static LightEstimationMode Disabled { get; } = new LightEstimationMode();
            public static LightEstimationMode AmbientIntensity { get; } = new LightEstimationMode();
        }

        public sealed class CloudAnchorMode : Java.Lang.Object
        {
            CloudAnchorMode() { }
            public static CloudAnchorMode Disabled { get; } = new CloudAnchorMode();
            public static CloudAnchorMode Enabled { get; } = new CloudAnchorMode();
        }
    }

    public sealed class TrackingState : Java.Lang.Object
    {
        TrackingState() { }
        public static TrackingState Paused { get; } = new TrackingState();
        public static TrackingState Stopped { get; } = new TrackingState();
        public static TrackingState Tracking { get; } = new TrackingState();
    }

    public interface ITrackable
    {
        TrackingState TrackingState { get; }
    }

    public sealed class Frame : Java.Lang.Object
    {
        internal Frame() { }

        public Camera Camera { get; } = new Camera();

        public PointCloud AcquirePointCloud() => new PointCloud();
    }

    public sealed class Camera : Java.Lang.Object
    {
        const double FieldOfViewY = Math.PI / 3;

        internal Camera() { }

        public Pose Pose => Pose.Identity;

        public TrackingState TrackingState => TrackingState.Tracking;

        /// <summary>A perspective projection (column-major, as OpenGL has it) over the display's aspect.</summary>
        public void GetProjectionMatrix(float[] dest, int offset, float near, float far)
        {
            // The vertical field of view is fixed at π/3 (60°), so f = 1/tan(30°) ≈ 1.732. On a
            // 1080×1920 portrait display, dest[0] = 1.732 × 1920 / 1080 ≈ 3.08 and dest[5] =
            // 1.732. ARCore instead derives the matrix from the device camera's intrinsics.
            var display = Application.Context.Resources.DisplayMetrics;
            float f = (float)(1 / Math.Tan(FieldOfViewY / 2));
            Array.Clear(dest, offset, 16);
            dest[offset] = f * display.HeightPixels / display.WidthPixels;
            dest[offset + 5] = f;
            dest[offset + 10] = (far + near) / (near - far);
            dest[offset + 11] = -1;
            dest[offset + 14] = 2 * far * near / (near - far);
        }
    }

    public sealed class PointCloud : Java.Lang.Object
    {
        internal PointCloud() { }

        public Java.Nio.FloatBuffer Points { get; } = Java.Nio.FloatBuffer.Wrap(new float[0]);

        /// <summary>
        /// Ticks count 100 ns units, so this is wall-clock time in nanoseconds, taken when the
        /// cloud is made. ARCore gives the camera frame's own timestamp.
        /// </summary>
        public long Timestamp { get; } = DateTime.UtcNow.Ticks * 100;

        public void Release() { }
    }

    /// <summary>A position and a rotation (unit quaternion x, y, z, w).</summary>
    public sealed class Pose : Java.Lang.Object
    {
        readonly float[] translation, rotation;

        public Pose(float[] translation, float[] rotation)
        {
            this.translation = translation;
            this.rotation = rotation;
        }

        public static Pose Identity { get; } = new Pose(new float[3], new float[] { 0, 0, 0, 1 });

        public float Tx() => translation[0];
        public float Ty() => translation[1];
        public float Tz() => translation[2];
        public float Qx() => rotation[0];
        public float Qy() => rotation[1];
        public float Qz() => rotation[2];
        public float Qw() => rotation[3];

        public float[] GetYAxis() => Rotate(new float[] { 0, 1, 0 });

        public float[] TransformPoint(float[] point)
        {
            var p = Rotate(point);
            return new[] { p[0] + translation[0], p[1] + translation[1], p[2] + translation[2] };
        }

        float[] Rotate(float[] v)
        {
            float x = rotation[0], y = rotation[1], z = rotation[2], w = rotation[3];
            float tx = 2 * (y * v[2] - z * v[1]), ty = 2 * (z * v[0] - x * v[2]), tz = 2 * (x * v[1] - y * v[0]);
            return new[] { v[0] + w * tx + y * tz - z * ty, v[1] + w * ty + z * tx - x * tz, v[2] + w * tz + x * ty - y * tx };
        }
    }

    public abstract class Plane : Java.Lang.Object, ITrackable
    {
        public abstract TrackingState TrackingState { get; }
        public abstract Plane SubsumedBy { get; }
        public abstract Pose CenterPose { get; }
        public abstract float ExtentX { get; }
        public abstract float ExtentZ { get; }
        public abstract Java.Nio.FloatBuffer Polygon { get; }

        public new abstract Type GetType();

        public sealed class Type : Java.Lang.Object
        {
            Type() { }
            public static Type HorizontalDownwardFacing { get; } = new Type();
            public static Type HorizontalUpwardFacing { get; } = new Type();
            public static Type Vertical { get; } = new Type();
        }
    }
}

namespace Google.AR.Core.Exceptions
{
    public class UnavailableException : Java.Lang.Exception { }

    public class UnavailableApkTooOldException : UnavailableException { }

    public class UnavailableArcoreNotInstalledException : UnavailableException { }

    public class UnavailableSdkTooOldException : UnavailableException { }

    public class UnavailableUserDeclinedInstallationException : UnavailableException { }

    public class SessionPausedException : Java.Lang.IllegalStateException
    {
        public SessionPausedException() : base("The session is paused") { }
    }
}
