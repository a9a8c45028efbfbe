using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalsaRo.Geometry3D;

namespace Common.AR
{
    /// <summary>
    /// Keeps the AR session's space laid on the model (<see cref="Controller.Phone2World"/>): the lowest floor the session
    /// finds is laid on the floor the camera stands on, and the feature points the session sees are taken into model space
    /// with the camera's pose of their moment. While it works on a point cloud its status is <see cref="MappingStatus.Mapping"/>.
    /// </summary>
    public class MappingUpdater
    {
        readonly Controller controller;
        readonly double floorY;
        volatile MappingStatus status;

        /// <param name="floorY">The height of the floor under the camera, in render space.</param>
        public MappingUpdater(Controller controller, double floorY)
        {
            this.controller = controller;
            this.floorY = floorY;
        }

        /// <summary>The feature points of the last point cloud, in render space.</summary>
        public IReadOnlyList<Float3> Points { get; private set; } = new List<Float3>();

        public MappingStatus GetStatus() => status;

        /// <param name="points">Gives the cloud's points, four floats each (x, y, z, confidence); valid only during this call.</param>
        public void ReceivePointCloudData(Controller pose, int count, Func<float[]> points, long timestamp)
        {
            var cloud = (float[])points().Clone();
            status = MappingStatus.Mapping;
            Task.Run(() =>
            {
                var toWorld = pose.Phone2World();
                var world = new List<Float3>(count);
                for (int i = 0; i < count; i++)
                {
                    world.Add(toWorld.TransformCoordinate(new Double3(cloud[4 * i], cloud[4 * i + 1], cloud[4 * i + 2])).ToFloat3());
                }
                Points = world;
                status = MappingStatus.Idle;
            });
        }

        /// <param name="floor">The lowest floor, in render space.</param>
        /// <param name="planeHeightsToCamera">The heights of the floors found, from the camera, lowest first.</param>
        public void ReceiveFloorData(ARPlane floor, List<float> planeHeightsToCamera)
        {
            controller.MoveWorld(new Double3(0, floorY - floor.Center.Y, 0));
        }
    }
}
