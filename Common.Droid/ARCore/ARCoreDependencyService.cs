/*
 * Drives ARCore on Android behind IAugmentedRealityService. IsARAvailable checks the camera
 * permission and ARCore install, Init creates and configures the Session, and OnResume resumes it.
 * OnDisplay then runs once per rendered frame: it updates the session, copies the camera pose into
 * the Controller and, while the MappingUpdater is not mapping, hands it point-cloud data and the
 * chosen floor plane. OnPause, Stop and Restart each release part of the shared state: the
 * session, the camera texture id and the floor fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using AndroidX.Core.Content;
using Common.AR;
using Common.Droid.Controls;
using Common.Droid.GLRenderer;
using RalsaRo.Geometry3D;
using Google.AR.Core;
using Google.AR.Core.Exceptions;
using Java.Nio;
using OpenTK.Graphics.ES20;
using Xamarin.Forms;
using Camera = Google.AR.Core.Camera;
using Class = Java.Lang.Class;
using Application = Android.App.Application;
using Common.DependencyServices;

namespace Common.Droid.ARCore
{
    internal class ARCoreDependencyService : IAugmentedRealityService
    {
        /// <summary>
        /// Scratch array returned by the point-cloud callback and reused across frames; when a
        /// cloud outgrows it, it is replaced with one 500 floats longer than needed, so it can hold
        /// more floats than are valid.
        /// </summary>
        private float[] pointbuffer = new float[16];

        private bool isReady = false;
        /// <summary>
        /// GL texture that ARCore writes the camera image into; INVALID_TEXTURE_ID (0) means none
        /// exists yet, which makes the next OnDisplay create one.
        /// </summary>
        private int connectedTextureId = 0;
        private const int INVALID_TEXTURE_ID = 0;
        private List<ARPlane> walls = new List<ARPlane>();
        private Controller controller = null;
        private MappingUpdater mapping = null;
        private Session session = null;
        /// <summary>
        /// Set once ARCore has started its install flow. OnResume then re-runs IsARAvailable, and
        /// RequestInstall passes the negation so the install prompt is asked for only on the first
        /// call.
        /// </summary>
        private bool installRequested = false;
        private Action readyAction = null;
        private Action<ARStatus> failAction = null;
        private GLTexture camtexture = null;
        private PointCloud lastPointCloud = null;
        /// <summary>
        /// Heights of the floor candidates relative to the camera, lowest plane first.
        /// </summary>
        private List<float> planeHeightsToCamera = null;
        /// <summary>
        /// ARCore plane treated as the floor; arFloor is its world-space copy sent to the
        /// MappingUpdater and is replaced whenever currentFloor changes.
        /// </summary>
        private Plane currentFloor = null;
        private ARPlane arFloor = null;

        /// <summary>
        /// Installed runs readyAction at once. InstallRequested only records the request, because
        /// the user leaves for the install screen and comes back through OnResume. A declined
        /// install reports InstallDeclined.
        /// </summary>
        private void RequestInstall()
        {
            var activity = Forms.Context as ExtentedFormsAppCompatActivity;
            try
            {
                var status = ArCoreApk.Instance.RequestInstall(activity, !installRequested);
                if (status == ArCoreApk.InstallStatus.Installed)
                {
                    readyAction?.Invoke();
                }
                else if (status == ArCoreApk.InstallStatus.InstallRequested)
                {
                    installRequested = true;
                }
            }
            catch (UnavailableUserDeclinedInstallationException)
            {
                failAction(ARStatus.InstallDeclined);
            }
        }

        /// <summary>
        /// A supported or unsupported answer goes straight to the callback, while a transient
        /// answer (ARCore still checking) makes a Handler run the same query again 200 ms later.
        /// </summary>
        public void IsSupported(Action<bool, string> callback)
        {
            var availability = ArCoreApk.Instance.CheckAvailability(Application.Context);
            if (availability.IsTransient)
            {
                // Re-query at 200ms intervals until we get a definitive response.
                new Handler().PostDelayed(() =>
                {
                    IsSupported(callback);
                }, 200);
            }

            if (availability.IsSupported)
            {
                callback(true, null);
            }
            else if (availability.IsUnsupported)
            {
                // ar is unsupported
                callback(false, null);
            }
        }

        /// <summary>
        /// Maps the display rotation onto UIRotation; any unmatched value keeps the Rotation0
        /// default.
        /// </summary>
        public UIRotation GetUIRotation()
        {
            UIRotation res = UIRotation.Rotation0;

            var activity = Forms.Context as ExtentedFormsAppCompatActivity;
            switch (activity.WindowManager.DefaultDisplay.Rotation)
            {
                case Android.Views.SurfaceOrientation.Rotation0:
                    res = UIRotation.Rotation0;
                    break;

                case Android.Views.SurfaceOrientation.Rotation90:
                    res = UIRotation.Rotation90;
                    break;

                case Android.Views.SurfaceOrientation.Rotation180:
                    res = UIRotation.Rotation180;
                    break;

                case Android.Views.SurfaceOrientation.Rotation270:
                    res = UIRotation.Rotation270;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Stores both callbacks for RequestInstall and OnResume, then awaits the camera permission
        /// and reports PermissionMissing if it is refused. Being async void, it returns to its
        /// caller before that answer arrives.
        /// </summary>
        public async void IsARAvailable(Action ready, Action<ARStatus> failed)
        {
            readyAction = ready;
            failAction = failed;

            var permission = await PermissionUtil.RequestPermission(Permission.Camera);
            if (!permission)
            {
                failed(ARStatus.PermissionMissing);
                return;
            }
            RequestInstall();
        }

        /// <summary>
        /// Keeps controller and mapping for OnDisplay. It returns false after calling message when
        /// the camera permission is missing or the session cannot be created.
        /// </summary>
        public bool Init(Controller controller, MappingUpdater mapping, Action<ARStatus> message)
        {
            this.controller = controller;
            this.mapping = mapping;

            if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                message(ARStatus.PermissionMissing);
                return false;
            }

            Java.Lang.Exception exception = null;
            string message_ = null;

            try
            {
                session = new Session(Application.Context);
                if (session == null)
                {
                    message(ARStatus.APKNotUpToDate);
                    return false;
                }
            }
            catch (UnavailableArcoreNotInstalledException e)
            {
                message_ = "Please install ARCore";
                exception = e;
            }
            catch (UnavailableApkTooOldException e)
            {
                message_ = "Please update ARCore";
                exception = e;
            }
            catch (UnavailableSdkTooOldException e)
            {
                message_ = "Please update this app";
                exception = e;
            }
            catch (Java.Lang.Exception e)
            {
                message_ = "This device does not support AR";
                exception = e;
            }
            // Every catch above sets message_, so any session failure is reported as
            // APKNotUpToDate whatever its cause.
            if (message_ != null)
            {
                message(ARStatus.APKNotUpToDate);
                return false;
            }

            var config = new Config(session);
            // Blocking mode makes session.Update wait for a new camera frame; only horizontal
            // planes are searched.
            config.SetUpdateMode(Config.UpdateMode.Blocking);
            config.SetPlaneFindingMode(Config.PlaneFindingMode.Horizontal);
            config.SetLightEstimationMode(Config.LightEstimationMode.Disabled);
            config.SetCloudAnchorMode(Config.CloudAnchorMode.Disabled);
            session.Configure(config);

            isReady = true;
            return true;
        }

        /// <summary>
        /// After this, OnDisplay returns null until Init creates a session again.
        /// </summary>
        public void Stop()
        {
            isReady = false;

            session?.Dispose();
            session = null;
        }

        /// <summary>
        /// The next UpdateFloorParameters call will then adopt a fresh floor with a new ARPlane.
        /// </summary>
        public void Restart()
        {
            if (currentFloor != null)
            {
                currentFloor.Dispose();
                currentFloor = null;
            }
        }

        /// <summary>
        /// Without a session, the permission and install flow is re-run with the saved callbacks,
        /// but only after an install was requested.
        /// </summary>
        public void OnResume()
        {
            if (session == null)
            {
                if (installRequested)
                {
                    IsARAvailable(readyAction, failAction);
                }

                return;
            }
            if (isReady)
            {
                session.Resume();
            }
        }

        /// <summary>
        /// Resetting connectedTextureId makes the next OnDisplay generate a new texture and attach
        /// it with SetCameraTextureName.
        /// </summary>
        public void OnPause()
        {
            if (connectedTextureId != INVALID_TEXTURE_ID)
            {
                connectedTextureId = INVALID_TEXTURE_ID;

                if (camtexture != null)
                {
                    camtexture.Dispose();
                    camtexture = null;
                }
            }
            if (session != null)
            {
                session.Pause();
            }
        }

        public Texture OnDisplay(Rectangle rect)
        {
            if (session == null)
            {
                return null;
            }
            if (connectedTextureId == INVALID_TEXTURE_ID)
            {
                // An external OES texture is the target ARCore needs for camera images.
                connectedTextureId = GL.GenTexture();
                camtexture = new GLTexture(connectedTextureId, 1920, 1080, "ar camera", TextureTarget.TextureExternalOes);
                session.SetCameraTextureName(connectedTextureId);

                try
                {
                    // This frame is read only to derive the camera's field of view.
                    var frame = session.Update();
                    Camera cam = frame.Camera;
                    float[] cameraProjectionMatrix = new float[16];
                    cam.GetProjectionMatrix(cameraProjectionMatrix, 0, 0.1f, 200f);
                    // In this column-major matrix, entry 5 is 1/tan(vfov/2) and entry 0 is
                    // 1/tan(hfov/2), so 2*atan(1/m) recovers each angle. For example, m[5] = 1
                    // gives 2*atan(1) = pi/2, a 90 degree view; m[5]/m[0] is then the
                    // width-to-height ratio.
                    controller.BaseVFOV = 2f * Math.Atan(1f / cameraProjectionMatrix[5]);
                    controller.BaseHFOV = 2f * Math.Atan(1f / cameraProjectionMatrix[0]);
                    controller.CamAspect = cameraProjectionMatrix[5] / cameraProjectionMatrix[0];
                    Double4x4 temp = ((Common.BimEngine.Camera)controller).GetProjectionMatrix(controller.CamAspect);
                    Double4x4 flip = new Double4x4(1, 0, cameraProjectionMatrix[8] * 0, 0,
                                                    0, 1, cameraProjectionMatrix[9] * 0, 0,
                                                    cameraProjectionMatrix[8], cameraProjectionMatrix[9], 1, 0,
                                                    0, 0, 0, 1);
                }
                catch (Exception)
                {
                    // connectedTextureId is already set, so the next call skips this setup even
                    // when this update threw.
                    return camtexture;
                }
            }
            // Any exception while processing the frame is swallowed, and the texture is returned
            // as usual.
            try
            {
                var frame = session.Update();
                Camera cam = frame.Camera;
                Pose pose = cam.Pose;
                if (cam.TrackingState == TrackingState.Tracking)
                {
                    ReceivePose(pose, controller);
                }
                // Point clouds and planes are collected only while the MappingUpdater is not in
                // Mapping status and tracking is not paused.
                if (mapping.GetStatus() != MappingStatus.Mapping
                    && cam.TrackingState != TrackingState.Paused)
                {
                    // The clone keeps this frame's pose together with the point data sent with it.
                    var controllerClone = controller.Clone();
                    PointCloud pointCloud = frame.AcquirePointCloud();
                    if (lastPointCloud == null || !lastPointCloud.Equals(pointCloud))
                    {
                        lastPointCloud = pointCloud;

                        // Points holds four floats per point (x, y, z, confidence), so Limit
                        // counts floats: 400 floats are 100 points, and more than 3 means at least
                        // one full point.
                        int pbLength = pointCloud.Points.Limit();
                        if (pbLength > 3)
                        {
                            // Floats are copied only when the MappingUpdater calls this function.
                            // Only the reported count times four floats of the returned array are
                            // data.
                            mapping.ReceivePointCloudData(controllerClone, pbLength / 4, () =>
                            {
                                if (pointbuffer.Length < pbLength)
                                {
                                    pointbuffer = new float[pbLength + 500];
                                }
                                // We need to "reset" the position counter, because someone
                                // might have read the buffer already.
                                pointCloud.Points.Rewind();
                                pointCloud.Points.Get(pointbuffer, 0, pbLength);

                                return pointbuffer;
                            }, pointCloud.Timestamp / 1000000000L);
                        }
                    }
                    pointCloud.Release();

                    // Visualize planes.
                    if (session != null)
                    {
                        var planeslist = new List<Plane>();
                        foreach (var item in session.GetAllTrackables(Class.FromType(typeof(Plane))))
                        {
                            var plane = (Plane)item;
                            planeslist.Add(plane);
                        }
                        var numFloors = planeslist.Where(p => p.GetType() == Plane.Type.HorizontalUpwardFacing).Count();
                        var numWalls = planeslist.Where(p => p.GetType() == Plane.Type.Vertical).Count();

                        // The floor and the height list are forwarded only when
                        // UpdateFloorParameters found a floor.
                        if (UpdateFloorParameters(planeslist.Where(p => p.GetType() == Plane.Type.HorizontalUpwardFacing), pose))
                        {
                            mapping.ReceiveFloorData(arFloor, planeHeightsToCamera);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return camtexture;
        }

        /// <summary>
        /// Finds the lowest floor to which the user has already mapped
        /// the building. Returns true and updates the plane
        /// if a floor is found.
        /// </summary>
        private bool UpdateFloorParameters(IEnumerable<Plane> planes, Pose poseAtTime)
        {
            // Returns false before touching any state when there is no plane, none is tracked or
            // none faces upward.
            if (planes == null
                || planes.Count() <= 0
                || !planes.Any(p => p.TrackingState == TrackingState.Tracking)
                || !planes.Any(p => p.GetType() == Plane.Type.HorizontalUpwardFacing))
            {
                return false;
            }

            var sortedPlanes = new List<Plane>();
            foreach (var plane in planes)
            {
                if (plane.TrackingState == TrackingState.Tracking
                    && plane.SubsumedBy == null
                    && plane.GetType() == Plane.Type.HorizontalUpwardFacing)
                {
                    var pose = plane.CenterPose;
                    var normal = pose.GetYAxis();
                    // Dot product of the plane-to-camera vector with the plane normal (the pose's
                    // Y axis), i.e. the camera's signed height above the plane. A plane at y = 0
                    // with normal (0, 1, 0) and the camera at y = 1.5 gives 1.5.
                    var cosHAngleToCam = (poseAtTime.Tx() - pose.Tx()) * normal[0] + (poseAtTime.Ty() - pose.Ty()) * normal[1] + (poseAtTime.Tz() - pose.Tz()) * normal[2];
                    if (cosHAngleToCam < 0) continue;       //it can't be the floor if we're standing below it
                    if (Math.Abs(plane.CenterPose.Ty()) > 2.5) continue; //quite possibly a table-top, not the floor, so skip it
                    // Bounding area in square metres: 0.6 x 0.8 = 0.48 is rejected.
                    if (plane.ExtentX * plane.ExtentZ < 0.5) continue; //too small to be the floor

                    sortedPlanes.Add(plane);
                }
            }
            // Lowest plane first. Each height is plane Y minus camera Y, so a plane at -1.4 with
            // the camera at 0.1 gives -1.5.
            sortedPlanes.Sort((x, y) => x.CenterPose.Ty().CompareTo(y.CenterPose.Ty()));
            planeHeightsToCamera = sortedPlanes.Select(f => f.CenterPose.Ty() - poseAtTime.Ty()).ToList();
            var floorPlane = sortedPlanes.FirstOrDefault();
            // With no candidate, the old floor outline is emptied under its lock and no floor data
            // is sent.
            if (floorPlane == null || floorPlane.TrackingState != TrackingState.Tracking)
            {
                if (arFloor != null)
                {
                    lock (arFloor.BoundaryTriangles)
                    {
                        arFloor.BoundaryTriangles.Clear();
                    }
                }
                return false;
            }
            else
            {
                if (currentFloor != null && currentFloor.TrackingState != TrackingState.Tracking)
                {
                    currentFloor.Dispose();
                    currentFloor = null;
                }
                // A different candidate replaces the stored floor only when it is lower; a higher
                // one leaves currentFloor and arFloor unchanged.
                if (currentFloor == null // we just saw the simulated floor for the first time
                    || (!currentFloor.Equals(floorPlane) //the simulated floor might be merged into the real floor
                        && currentFloor.CenterPose.Ty() > floorPlane.CenterPose.Ty())) // or this new plane is lower than the one we know
                {
                    if (currentFloor != null && currentFloor.SubsumedBy != null)
                    {
                        var mergedto = currentFloor.SubsumedBy;
                        mergedto.Equals(floorPlane);
                    }

                    currentFloor = floorPlane;
                    arFloor = new ARPlane();
                }

                UpdatePlaneParameters(currentFloor, arFloor);
                return true;
            }
        }

        /// <summary>
        /// Collects all tracked vertical planes as walls.
        /// Returns true if at least one wall is found.
        /// </summary>
        private bool UpdateWallParameters(IEnumerable<Plane> planes, Pose poseAtTime)
        {
            if (planes == null
                || planes.Count() <= 0
                || !planes.Any(p => p.TrackingState == TrackingState.Tracking)
                || !planes.Any(p => p.GetType() == Plane.Type.Vertical))
            {
                return false;
            }

            var res = new List<Plane>();
            foreach (var plane in planes)
            {
                if (plane.TrackingState == TrackingState.Tracking
                    && plane.SubsumedBy == null
                    && plane.GetType() == Plane.Type.Vertical)
                {
                    res.Add(plane);
                }
            }
            if (res.Count < 1)
            {
                return false;
            }

            //not exact, but imo good enough for now
            walls.Clear();
            foreach (var plane in res)
            {
                var arplane = new ARPlane();
                UpdatePlaneParameters(plane, arplane);
                walls.Add(arplane);
            }

            return true;
        }

        /// <summary>
        /// Copies an ARCore plane into an ARPlane in world coordinates through
        /// controller.Phone2World(). It fills in the centre, the extents, a triangle fan over the
        /// boundary polygon, and a normal taken from that fan.
        /// </summary>
        private void UpdatePlaneParameters(Plane plane, ARPlane arPlane)
        {
            Pose planePoseFrame = plane.CenterPose;
            arPlane.Center = controller.Phone2World().TransformCoordinate(new Double3(planePoseFrame.Tx(), planePoseFrame.Ty(), planePoseFrame.Tz()));

            arPlane.Extents = new RalsaRo.Geometry2D.Double2(plane.ExtentX, plane.ExtentZ);

            Float4x4 phone2world = new Float4x4(controller.Phone2World());
            // Polygon holds x, z pairs in the plane's local frame. CenterPose turns each pair into
            // an ARCore position, and phone2world then turns that into world space.
            FloatBuffer polygon = plane.Polygon;
            if (polygon != null)
            {
                lock (arPlane)
                {
                    polygon.Rewind();
                    var triangles = new List<Float3>();
                    var center = arPlane.Center.ToFloat3();
                    var p2 = Float3.Zero;
                    // Builds triples of vertex, centre, next vertex. The lines after the loop link
                    // back to the first vertex, so v0, v1, v2 start with v0,c,v1 then v1,c,v2 and
                    // end with v2,c,v0.
                    while (polygon.HasRemaining)
                    {
                        float x = polygon.Get();
                        float z = polygon.Get();
                        float[] p = plane.CenterPose.TransformPoint(new float[] { x, 0, z });
                        p2 = phone2world.TransformCoordinate(new Float3(p[0], p[1], p[2]));
                        if (triangles.Count > 0)
                        {
                            triangles.Add(p2);
                        }
                        triangles.Add(p2);
                        triangles.Add(center);
                    }
                    // close the polygon
                    triangles.Add(p2);
                    triangles.Add(p2);
                    triangles.Add(center);
                    triangles.Add(triangles.First());
                    arPlane.BoundaryTriangles = triangles;

                    Double3 a = triangles.First().ToDouble3();
                    // b is the first vertex of the triangle about a quarter of the way round: 48
                    // entries give (47/3)/4 = 3, so index 9.
                    int mididx = ((triangles.Count - 1) / 3) / 4;
                    Double3 b = triangles[mididx * 3].ToDouble3();
                    Double3 c = arPlane.Center;
                    Double3 v = c - a;
                    Double3 w = c - b;
                    arPlane.Normal = Double3.Cross(v, w).Normalize();
                }
            }
        }

        /// <summary>
        /// Copies the translation and the x, y, z, w quaternion; a null pose or controller is
        /// ignored.
        /// </summary>
        private static void ReceivePose(Pose pose, Controller target)
        {
            if (pose == null || target == null)
            {
                return;
            }

            target.APITranslation = new Double3(pose.Tx(), pose.Ty(), pose.Tz());
            target.APIQuaternion = new Double4(pose.Qx(), pose.Qy(), pose.Qz(), pose.Qw());
        }
    }
}
