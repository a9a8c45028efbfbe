/*
 * Turns point clouds from the AR session into world-space points on a worker task and publishes
 * them through Points. GetStatus reports Mapping while a conversion is queued or running. Floor
 * data lifts or lowers the controller's world mapping so that the floor lands at floorY.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalsaRo.Geometry3D;

namespace Common.AR
{
    public class MappingUpdater
    {
        readonly Controller controller;
        readonly double floorY;
        volatile MappingStatus status;

        public MappingUpdater(Controller controller, double floorY)
        {
            this.controller = controller;
            this.floorY = floorY;
        }

        public IReadOnlyList<Float3> Points { get; private set; } = new List<Float3>();

        public MappingStatus GetStatus() => status;

        // points: four floats each (x, y, z, confidence), valid only during this call
        public void ReceivePointCloudData(Controller pose, int count, Func<float[]> points, long timestamp)
        {
            // Copied before the task starts. The array must hold at least 4 × count floats, and
            // the confidence float of each point is skipped.
            var cloud = (float[])points().Clone();
            status = MappingStatus.Mapping;
            Task.Run(() =>
            {
                // Points are mapped with the pose passed in, while floor data moves the controller
                // given at construction.
                var toWorld = pose.Phone2World();
                var world = new List<Float3>(count);
                for (int i = 0; i < count; i++)
                {
                    world.Add(toWorld.TransformCoordinate(new Double3(cloud[4 * i], cloud[4 * i + 1], cloud[4 * i + 2])).ToFloat3());
                }
                // The whole list is replaced at once, so readers see either the old set or the new
                // one, never a partial one.
                Points = world;
                status = MappingStatus.Idle;
            });
        }

        public void ReceiveFloorData(ARPlane floor, List<float> planeHeightsToCamera)
        {
            // Example: floorY 0 and a floor centre y of -1.4 give an offset of 1.4 upward.
            controller.MoveWorld(new Double3(0, floorY - floor.Center.Y, 0));
        }
    }
}
