// Stand-in for Google ARCore's Xamarin binding (Google.AR.Core, Google.AR.Core.Exceptions): the stand-in device is not AR capable, so availability says unsupported and sessions can't be made.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Google.AR.Core.Exceptions;

namespace Google.AR.Core
{
    public class ArCoreApk : Java.Lang.Object
    {
        public static ArCoreApk Instance { get; } = new ArCoreApk();

        public Availability CheckAvailability(Context context) => Availability.UnsupportedDeviceNotCapable;

        public InstallStatus RequestInstall(Activity activity, bool userRequestedInstall) => throw new UnavailableDeviceNotCompatibleException();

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

            public static Availability UnknownChecking { get; } = new Availability(true, false);
            public static Availability UnsupportedDeviceNotCapable { get; } = new Availability(false, false);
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
        public Session(Context context) => throw new UnavailableDeviceNotCompatibleException();

        public void Configure(Config config) { }
        public void Resume() { }
        public void Pause() { }
        public void SetCameraTextureName(int textureId) { }
        public Frame Update() => throw new Java.Lang.IllegalStateException("Session is not resumed");
        public ICollection<ITrackable> GetAllTrackables(Java.Lang.Class filterType) => new List<ITrackable>();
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

    public abstract class Frame : Java.Lang.Object
    {
        public abstract Camera Camera { get; }
        public abstract PointCloud AcquirePointCloud();
    }

    public abstract class Camera : Java.Lang.Object
    {
        public abstract Pose Pose { get; }
        public abstract TrackingState TrackingState { get; }
        public abstract void GetProjectionMatrix(float[] dest, int offset, float near, float far);
    }

    public abstract class PointCloud : Java.Lang.Object
    {
        public abstract Java.Nio.FloatBuffer Points { get; }
        public abstract long Timestamp { get; }
        public abstract void Release();
    }

    public abstract class Pose : Java.Lang.Object
    {
        public abstract float Tx();
        public abstract float Ty();
        public abstract float Tz();
        public abstract float Qx();
        public abstract float Qy();
        public abstract float Qz();
        public abstract float Qw();
        public abstract float[] GetYAxis();
        public abstract float[] TransformPoint(float[] point);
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

    public class UnavailableDeviceNotCompatibleException : UnavailableException { }

    public class UnavailableSdkTooOldException : UnavailableException { }

    public class UnavailableUserDeclinedInstallationException : UnavailableException { }
}
