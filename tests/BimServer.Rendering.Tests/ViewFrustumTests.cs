/*
 * Checks ViewFrustum's point and box tests against one fixed camera. The camera is built once from
 * a LookAt view matrix and once from eye, target and up vectors, and both must give the same
 * answers.
 */
using RalsaRo.Geometry3D;
using Xunit;

namespace BimServer.Rendering.Tests
{
    public class ViewFrustumTests
    {
        // 90 degrees wide, near 0.5, far 100, from (0, 0, 10) towards -z.
        static ViewFrustum Frustum(bool fromMatrices)
        {
            var frustum = new ViewFrustum();
            frustum.SetFrustum(Viewing.ProjectionFOV(1, 1, 0.5, 100));
            if (fromMatrices)
                frustum.SetView(Viewing.LookAt(new Double3(0, 0, 10), new Double3(0, 0, 0)));
            else
                frustum.SetView(new Double3(0, 0, 10), new Double3(0, 0, 0), new Double3(0, 1, 0));
            return frustum;
        }

        /// <summary>
        /// The origin is 10 from the eye, and a 90-degree view reaches 10 to each side there, so
        /// 9,-9 lies inside and 11 does not. z 9.7 is only 0.3 from the eye, nearer than 0.5, and z
        /// -95 is 105 away, past the far plane at 100.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, true)]
        [InlineData(9, -9, 0, true)]
        [InlineData(11, 0, 0, false)]
        [InlineData(0, 11, 0, false)]
        [InlineData(0, 0, 9.7, false)]
        [InlineData(0, 0, -95, false)]
        public void PointsInsideTheViewingVolume(double x, double y, double z, bool inside)
        {
            Assert.Equal(inside, Frustum(false).Inside(new Double3(x, y, z)));
            Assert.Equal(inside, Frustum(true).Inside(new Double3(x, y, z)));
        }

        /// <summary>
        /// The box at x 8..12 straddles the side plane, which lies at x 9 to 11 over the box's
        /// depth. The box at z 11..12 lies behind the eye.
        /// </summary>
        [Theory]
        [InlineData(-1, -1, -1, 1, 1, 1, ViewFrustum.IntersectStatus.Inside)]
        [InlineData(8, -1, -1, 12, 1, 1, ViewFrustum.IntersectStatus.Intersecting)]
        [InlineData(20, -1, -1, 22, 1, 1, ViewFrustum.IntersectStatus.Outside)]
        [InlineData(-1, -1, 11, 1, 1, 12, ViewFrustum.IntersectStatus.Outside)]
        public void BoxesAgainstTheViewingVolume(double x0, double y0, double z0, double x1, double y1, double z1, ViewFrustum.IntersectStatus status)
        {
            Assert.Equal(status, Frustum(true).BBoxIntersecting(new Double3(x0, y0, z0), new Double3(x1, y1, z1)));
        }
    }
}
