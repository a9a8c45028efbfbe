using System;
using Common.BimEngine;
using RalsaRo.Geometry3D;

namespace Common.AR
{
    /// <summary>
    /// The camera of the augmented reality view, moved by the phone. The AR session hands over the phone's pose in its own
    /// space (<see cref="APITranslation"/>, <see cref="APIQuaternion"/>: metres, y up, the phone looking along -z when not
    /// turned; the space starts where the phone was when the session started) and the camera's field of view.
    /// <see cref="Phone2World"/> lays that space in the model: the first pose is where this camera stood then, looking along
    /// its heading; the <see cref="MappingUpdater"/> corrects it.
    /// </summary>
    public class Controller : Camera
    {
        Double4x4? phone2World;
        Double3 apiTranslation;
        Double4 apiQuaternion = new Double4(0, 0, 0, 1);

        /// <summary>The camera image's field of view (radians), which the view draws with.</summary>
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

        /// <summary>From the AR session's space to the model's render space.</summary>
        public Double4x4 Phone2World()
        {
            if (phone2World == null)
            {
                var (sin, cos) = Math.SinCos(Math.Atan2(ViewDirection.X, -ViewDirection.Z));
                var heading = new Double4x4(cos, 0, sin, 0, 0, 1, 0, 0, -sin, 0, cos, 0, 0, 0, 0, 1);
                phone2World = Double4x4.CreateTranslation(-apiTranslation) * heading * Double4x4.CreateTranslation(EyePos);
            }
            return phone2World.Value;
        }

        /// <summary>The camera as it is now, for work on data of this moment that ends later.</summary>
        public Controller Clone() => (Controller)MemberwiseClone();

        internal void MoveWorld(Double3 offset)
        {
            phone2World = Phone2World() * Double4x4.CreateTranslation(offset);
            FollowPose();
        }

        void FollowPose()
        {
            var toWorld = Phone2World();
            EyePos = toWorld.TransformCoordinate(apiTranslation);
            var axis = new Double3(apiQuaternion.X, apiQuaternion.Y, apiQuaternion.Z);
            var forward = new Double3(0, 0, -1);
            var turn = 2 * Double3.Cross(axis, forward);
            ViewDirection = toWorld.TransformNormal(forward + apiQuaternion.W * turn + Double3.Cross(axis, turn)).Normalize();
        }
    }
}
