/*
 * Keeps a camera in step with an AR session's pose. Each new session position or orientation
 * passes through a phone-to-world matrix into the EyePos and ViewDirection of the underlying
 * Camera. The matrix is built on first use from the camera's pose at that moment and then cached.
 * MoveWorld shifts the matrix and reapplies the pose. Clone copies the cached matrix as a value,
 * so later moves of the original do not reach the copy.
 */
using System;
using Common.BimEngine;
using RalsaRo.Geometry3D;

namespace Common.AR
{
    // The AR session's pose is in metres, y up, the phone looking along -z when not turned, from where the session started
    public class Controller : Camera
    {
        /// <summary>
        /// Null until first needed; once it is set, only MoveWorld changes it.
        /// </summary>
        Double4x4? phone2World;
        Double3 apiTranslation;
        Double4 apiQuaternion = new Double4(0, 0, 0, 1);

        public double BaseVFOV
        {
            get => FieldOfViewY;
            set => FieldOfViewY = value;
        }

        public double BaseHFOV { get; set; }

        public double CamAspect { get; set; }

        public Double3 APITranslation
        {
            get => apiTranslation;
            set
            {
                apiTranslation = value;
                FollowPose();
            }
        }

        public Double4 APIQuaternion
        {
            get => apiQuaternion;
            set
            {
                apiQuaternion = value;
                FollowPose();
            }
        }

        public Double4x4 Phone2World()
        {
            if (phone2World == null)
            {
                // The heading is the yaw of the current view about y, measured from -z. A view of
                // (0, 0, -1) gives 0 and an identity turn; a view of (1, 0, 0) gives π/2.
                var (sin, cos) = Math.SinCos(Math.Atan2(ViewDirection.X, -ViewDirection.Z));
                var heading = new Double4x4(cos, 0, sin, 0, 0, 1, 0, 0, -sin, 0, cos, 0, 0, 0, 0, 1);
                // Read left to right, the product cancels the session's current position, turns by
                // the heading and moves to EyePos, so the phone's position at this moment maps
                // onto the current eye position.
                phone2World = Double4x4.CreateTranslation(-apiTranslation) * heading * Double4x4.CreateTranslation(EyePos);
            }
            return phone2World.Value;
        }

        public Controller Clone() => (Controller)MemberwiseClone();

        internal void MoveWorld(Double3 offset)
        {
            // Appends the offset after the cached mapping, building the mapping first if needed,
            // so every later pose lands shifted by the offset.
            phone2World = Phone2World() * Double4x4.CreateTranslation(offset);
            FollowPose();
        }

        void FollowPose()
        {
            var toWorld = Phone2World();
            EyePos = toWorld.TransformCoordinate(apiTranslation);
            // Rotates forward by the quaternion using v + 2w(u×v) + 2u×(u×v), where u is the
            // vector part; this is exact for a unit quaternion. The result is then turned into
            // world axes.
            var axis = new Double3(apiQuaternion.X, apiQuaternion.Y, apiQuaternion.Z);
            var forward = new Double3(0, 0, -1);
            var turn = 2 * Double3.Cross(axis, forward);
            ViewDirection = toWorld.TransformNormal(forward + apiQuaternion.W * turn + Double3.Cross(axis, turn)).Normalize();
        }
    }
}
