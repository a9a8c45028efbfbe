/*
 * Models a camera view volume as six planes and eight corner points, and tests points, boxes and
 * polygons against it. SetFrustum sets the dimensions, either from explicit extents or read back
 * from an inverted projection matrix, and SetView sets the orientation. Only SetView calls
 * UpdatePerspective, so SetView must run after SetFrustum for the corners and planes to reflect
 * new dimensions. UpdatePerspective builds an orthonormal basis, places the corners and derives
 * each plane as a normal plus an offset. Inside, BBoxIntersecting and ClipPolygon then treat
 * Dot(normal, p) greater than the offset as outside.
 */
using RalsaRo.Geometry3D;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BimServer.Rendering
{
    public class ViewFrustum
    {
        //!< Dimensions
        private double left;
        /// <summary>
        /// These are offsets of the near corners from the view axis, along nright for left and
        /// right and along nup for bottom and top.
        /// </summary>
        private double right;
        private double bottom;
        private double top;
        private double near; //!< Near < Far , Near > 0
        private double far; //!< Far > 0
        /// <summary>
        /// Factor from near-plane extents to far-plane extents: far/near for perspective (near 1
        /// and far 100 give 100), and 1 for orthographic, where both planes have the same size.
        /// </summary>
        private double nearfarscale;

        //!< View
        public Double3 eye; //!< Eye position - world space.
        /// <summary>
        /// Used as a target point, because CalcNormalized takes lookat - eye as the forward
        /// direction.
        /// </summary>
        public Double3 lookat; //!< Direction vector - world space.
        public Double3 up; //!< Up vector - normalized - world space.

        //!< Derived
        private Double3 ntr, ntl, nbl, nbr, ftr, ftl, fbl, fbr;

        //!< Normalized view
        private Double3 normal_near, normal_far, normal_left, normal_right, normal_top, normal_bottom;
        /// <summary>
        /// Plane offsets paired with the normals above; a point p is beyond a plane when
        /// Dot(normal, p) exceeds that plane's offset.
        /// </summary>
        private double near_d, far_d, left_d, right_d, top_d, bottom_d;

        //!<Projection properties
        private Double3 nforward, nup, nright;

        //!< Set active projection mode - considers any other given perspective constraints
        public void SetFrustum(double left, double right, double bottom, double top, double near, double far, bool orthographic = false)
        {
            this.left = left;
            this.right = right;
            this.bottom = bottom;
            this.top = top;
            this.near = near;
            this.far = far;
            // For perspective, the far corners are the near extents scaled by far/near, so near
            // must be nonzero.
            nearfarscale = orthographic ? 1 : far / near;
        }

        //!< Set view frustum from projection matrix with infinite far clipplane
        public void SetFrustum(Double4x4 proj)
        {
            // Unprojecting NDC depth 0 and 1 on the view axis gives the view-space z of the two
            // depth planes; SetFrustum later negates them into distances.
            var invproj = Double4x4.Invert(proj);
            var near = invproj.TransformCoordinate(new Double3(0, 0, 0)).Z;
            var far = invproj.TransformCoordinate(new Double3(0, 0, 1)).Z;

            // If the depth-1 point is nearer to the eye than the depth-0 point, as in
            // reversed-depth projections, the two are swapped, and nz/fz record which NDC depth
            // now belongs to which plane.
            var swap = -far < -near;
            if (swap)
            {
                var tmp = near;
                near = far;
                far = tmp;
            }

            var nz = swap ? 1 : 0;
            var fz = swap ? 0 : 1;

            // Extents are sampled at the near plane's NDC depth along x and y, giving the
            // view-space left, right, bottom and top there.
            var l = invproj.TransformCoordinate(new Double3(-1, 0, nz)).X;
            var r = invproj.TransformCoordinate(new Double3(1, 0, nz)).X;
            var b = invproj.TransformCoordinate(new Double3(0, -1, nz)).Y;
            var t = invproj.TransformCoordinate(new Double3(0, 1, nz)).Y;

            // fl is the left extent at the far plane; it sets nearfarscale from the matrix itself,
            // so an orthographic matrix, where fl equals l, yields 1.
            var fl = invproj.TransformCoordinate(new Double3(-1, 0, fz)).X;
            // When far is NaN, at or beyond -1e10, or not negative, as an infinite far plane
            // produces, it is clamped to -1e10 and fl is extrapolated at the same perspective
            // ratio.
            if (!(far > -1e10) || !(far < 0))
            {
                far = -1e10;
                fl = l * far / near;
            }

            // Negating near and far turns view-space z into positive distances, and nearfarscale
            // is then overwritten with fl/l. Example: l = -0.1 at near 0.1 and fl = -1000 at far
            // 1000 give 10000, the same as far/near.
            SetFrustum(l, r, b, t, -near, -far);
            nearfarscale = fl / l;
        }

        //!<Set eye, center (look), up
        public void SetView(Double3 eye, Double3 lookat, Double3 up)
        {
            // If forward and up are nearly parallel, their cross product vanishes and nright could
            // not be normalized, so up is nudged along X.
            var cross = Double3.Cross(Double3.Normalize(lookat - eye), Double3.Normalize(up));
            if (cross.Length() < 0.0001)
            {
                up.X += 0.01; //!< Avoid degenerate up direction
            }
            this.eye = eye;
            this.lookat = lookat;
            this.up = up;

            // Corners and planes are rebuilt only here, so dimensions set earlier by SetFrustum
            // take effect at this point.
            UpdatePerspective();
        }

        public void SetView(Double4x4 view)
        {
            // The inverse view matrix maps camera space to world space: the origin gives eye,
            // camera -Z gives a point in front, and camera +Y gives up. The scales 100 and 10 do
            // not matter, because CalcNormalized normalizes.
            var inv = Double4x4.Invert(view);
            var eye = inv.TransformCoordinate(Double3.Zero);
            var lookat = inv.TransformNormal(new Double3(0, 0, -100)) + eye;
            var up = inv.TransformNormal(new Double3(0, 10, 0));
            SetView(eye, lookat, up);
        }

        //!< Get normalized view vectors
        private void CalcNormalized()
        {
            nforward = lookat - eye;
            nforward.Normalize();
            nup = up;
            nup.Normalize();
            nright = Double3.Cross(nforward, nup);
            nright.Normalize();
            // Recomputing nup from nright and nforward makes it exactly perpendicular to forward
            // even when the supplied up was tilted, giving an orthonormal basis.
            nup = Double3.Cross(nright, nforward); //!<Normalize
            nup.Normalize();
        }

        //!< Get bounding box of frustrum for debug drawing
        public List<Double3> GetFrustrumBox() { return new List<Double3>() { nbl, nbr, ntr, ntl, fbl, fbr, ftr, ftl }; }

        //!< Recalculate frustum corners
        private void UpdatePerspective()
        {
            CalcNormalized();
            ntr = nforward * near + nup * top + nright * right + eye;
            ntl = nforward * near + nup * top + nright * left + eye;
            nbr = nforward * near + nup * bottom + nright * right + eye;
            nbl = nforward * near + nup * bottom + nright * left + eye;

            // Each far corner is the far-plane center plus the near extents scaled by
            // nearfarscale; for example, top 1 with near 1 and far 10 puts the far top at 10.
            var v = nforward * far + eye;
            ftr = v + nup * nearfarscale * top + nright * nearfarscale * right;
            ftl = v + nup * nearfarscale * top + nright * nearfarscale * left;
            fbr = v + nup * nearfarscale * bottom + nright * nearfarscale * right;
            fbl = v + nup * nearfarscale * bottom + nright * nearfarscale * left;

            normal_near = -nforward;
            normal_far = nforward;

            // Each side normal is the cross product of two edges leaving a near corner, with the
            // operand order chosen so that, with nup = Cross(nright, nforward), the normal points
            // away from the volume.
            normal_left = Double3.Cross(ftl - ntl, nbl - ntl);
            normal_left.Normalize();
            normal_right = Double3.Cross(nbr - ntr, ftr - ntr);
            normal_right.Normalize();
            normal_bottom = Double3.Cross(nbl - nbr, fbr - nbr);
            normal_bottom.Normalize();
            normal_top = Double3.Cross(ntr - ntl, ftl - ntl); //!< normal is opposite from others, but is never used as positive side
            normal_top.Normalize();

            // Each offset is the plane normal dotted with two corners lying on that plane; taking
            // the larger absorbs rounding between them.
            near_d = Math.Max(Double3.Dot(normal_near, nbl), Double3.Dot(normal_near, ntr));
            far_d = Math.Max(Double3.Dot(normal_far, fbl), Double3.Dot(normal_far, ftr));
            left_d = Math.Max(Double3.Dot(normal_left, nbl), Double3.Dot(normal_left, ftl));
            right_d = Math.Max(Double3.Dot(normal_right, nbr), Double3.Dot(normal_right, ftr));
            top_d = Math.Max(Double3.Dot(normal_top, ntl), Double3.Dot(normal_top, ftr));
            bottom_d = Math.Max(Double3.Dot(normal_bottom, nbl), Double3.Dot(normal_bottom, fbr)); //!< normal is opposite from others, but is never used as positive side
        }

        /// <summary>
        /// Outside means the box is wholly beyond one plane, Inside means it is behind all six, and
        /// Intersecting covers everything else.
        /// </summary>
        public enum IntersectStatus { Inside, Outside, Intersecting }

        public Double3 Eye { get { return eye; } }


        //!< Test is a point is inside frustum
        public bool Inside(Double3 point)
        {
            // Returns at the first plane the point lies beyond; a point exactly on a plane counts
            // as inside.
            if (Double3.Dot(normal_near, point) > near_d)
                return false;
            if (Double3.Dot(normal_far, point) > far_d)
                return false;
            if (Double3.Dot(normal_left, point) > left_d)
                return false;
            if (Double3.Dot(normal_right, point) > right_d)
                return false;
            if (Double3.Dot(normal_top, point) > top_d)
                return false;
            if (Double3.Dot(normal_bottom, point) > bottom_d)
                return false;

            return true;
        }

        //!< Test if a point is inside the frustum widened by offset
        public bool OffsetInside(Double3 point, double offset)
        {

            //z clipplanes exact
            if (Double3.Dot(normal_near, point - (nbr + normal_near * offset)) > 0)
                return false;
            // Each plane is shifted outward by offset along its normal before the test, so points
            // up to offset beyond it still pass, and a negative offset shrinks the volume.
            if (Double3.Dot(normal_far, point - (fbr + normal_far * offset)) > 0)
                return false;

            // For |near| above 5, the side planes are tested through their near corners; otherwise
            // each side plane's reference point slides along the side edge with the point's depth.
            if (Math.Abs(near) > 5)
            {
                if (Double3.Dot(normal_left, point - (nbl + normal_left * offset)) > 0)
                    return false;
                if (Double3.Dot(normal_right, point - (nbr + normal_right * offset)) > 0)
                    return false;
                if (Double3.Dot(normal_top, point - (ntr + normal_top * offset)) > 0)
                    return false;
                if (Double3.Dot(normal_bottom, point - (nbr + normal_bottom * offset)) > 0)
                    return false;
            }
            else  //!< Using center of near and far planes for near distances for stability
            {
                // d is the point's relative depth between near and far: with near 1, far 101 and a
                // point 51 from the eye, d is 0.5, so the reference point sits midway along the
                // edge.
                var d = (point.Dist(eye) - near) / (far - near);
                var invd = 1 - d;
                if (Double3.Dot(normal_left, point - (fbl * d + nbl * invd + normal_left * offset)) > 0)
                    return false;
                if (Double3.Dot(normal_right, point - (fbr * d + nbr * invd + normal_right * offset)) > 0)
                    return false;
                if (Double3.Dot(normal_top, point - (ftr * d + ntr * invd + normal_top * offset)) > 0)
                    return false;
                if (Double3.Dot(normal_bottom, point - (fbr * d + nbr * invd + normal_bottom * offset)) > 0)
                    return false;
            }

            //x-y clipplanes cross-product
            if (far < 1000 && Double3.Dot(normal_far, point - fbr) > 0)
            {
                // For a short frustum, a point beyond the far plane is also tested by its distance
                // to a far-plane edge. v1 and v2 start at fbr and are replaced by the edge of
                // whichever side the point lies past, with a top or bottom match overriding a left
                // or right one.
                var v1 = fbr;
                var v2 = fbr;
                if (Double3.Dot(normal_left, point - fbl) > 0)
                {
                    v1 = fbl;
                    v2 = ftl;
                }
                else if (Double3.Dot(normal_right, point - fbr) > 0)
                {
                    v2 = ftr;
                }
                if (Double3.Dot(normal_top, point - ftl) > 0)
                {
                    v1 = ftl;
                    v2 = ftr;
                }
                else if (Double3.Dot(normal_bottom, point - fbl) > 0)
                {
                    v2 = fbl;
                }
                // The distance from the point to the line through v1 and v2 is the cross product's
                // length divided by the edge length; if both stayed fbr, the length is 0 and the
                // test is skipped.
                var length = v1.Dist(v2);
                if (length > 0)
                {
                    var cross = Double3.Cross(point - v1, point - v2).Length();
                    if (cross / length > offset)
                        return false;
                }
            }

            return true;
        }

        //!<Check if bounding box intersects the frustum
        public IntersectStatus BBoxIntersecting(Double3 bbmin, Double3 bbmax)
        {
            // Set when some plane passes through the box; it stays false only if the box is behind
            // all six planes.
            var intersecting = false;

            //!< Check if any corner of box is in (Inside) or not (Intersecting) inside each of the frustum faces. If all corners are in for any face it is outside.
            for (var c = 0; c < 6; c++)
            {
                var n = normal_near;
                var d = near_d;
                switch (c)
                {
                    case 1:
                        n = normal_far;
                        d = far_d;
                        break;
                    case 2:
                        n = normal_top;
                        d = top_d;
                        break;
                    case 3:
                        n = normal_bottom;
                        d = bottom_d;
                        break;
                    case 4:
                        n = normal_left;
                        d = left_d;
                        break;
                    case 5:
                        n = normal_right;
                        d = right_d;
                        break;
                }
                //!< Do both test in LH AABB
                //!< First find the closest and the farthest corner
                var p = new Double3(n.X < 0 ? bbmax.X : bbmin.X, n.Y < 0 ? bbmax.Y : bbmin.Y, n.Z < 0 ? bbmax.Z : bbmin.Z);
                var dpn = n.Dot(p);
                if (dpn - d > 0)
                {
                    return IntersectStatus.Outside;
                }
                else
                {
                    // bbmin + bbmax - p mirrors p through the box center, giving the corner with
                    // the largest dot along n; if that corner crosses, the box straddles the
                    // plane.
                    var pn = bbmin + bbmax - p;
                    if (n.Dot(pn) - d > 0)
                    {
                        intersecting = true;
                    }
                }
            }

            //!< Handle special case with near inside far
            if (far < 1000 & intersecting)
            {
                // For a box that straddles planes of a short frustum, the eight frustum corners
                // are compared against each box face along the world axes, and Outside is returned
                // when all eight lie past the same face.
                var vc = new Double3[] { nbr, ntr, ntl, nbl, fbr, ftr, ftl, fbl };
                var nval = 0;
                nval = 0;
                foreach (var v in vc)
                {
                    if (v.X > bbmax.X)
                    {
                        nval++;
                    }
                }
                if (nval == 8)
                    return IntersectStatus.Outside;

                nval = 0;
                foreach (var v in vc)
                {
                    if (v.X < bbmin.X)
                    {
                        nval++;
                    }
                }
                if (nval == 8)
                    return IntersectStatus.Outside;

                nval = 0;
                foreach (var v in vc)
                {
                    if (v.Y > bbmax.Y)
                    {
                        nval++;
                    }
                }
                if (nval == 8)
                    return IntersectStatus.Outside;

                nval = 0;
                foreach (var v in vc)
                {
                    if (v.Y < bbmin.Y)
                    {
                        nval++;
                    }
                }
                if (nval == 8)
                    return IntersectStatus.Outside;

                nval = 0;
                foreach (var v in vc)
                {
                    if (v.Z > bbmax.Z)
                    {
                        nval++;
                    }
                }
                if (nval == 8)
                    return IntersectStatus.Outside;

                nval = 0;
                foreach (var v in vc)
                {
                    if (v.Z < bbmin.Z)
                    {
                        nval++;
                    }
                }
                if (nval == 8)
                    return IntersectStatus.Outside;
            }

            // Inside only when no plane passed through the box.
            if (!intersecting)
                return IntersectStatus.Inside;
            return IntersectStatus.Intersecting;

        }

        //!<Check if bounding box intersects the frustum
        public IntersectStatus BBoxIntersecting(AABB box)
        {
            return BBoxIntersecting(box.Min, box.Max);
        }

        //!<Check if bounding box intersects the frustum
        public bool BBoxVisible(AABB box)
        {
            // Visible covers both Inside and Intersecting.
            return BBoxIntersecting(box) != IntersectStatus.Outside;
        }

        //!< Check if bounding box is inside
        public bool BBoxInside(AABB box)
        {
            // Because the frustum is convex, the box is wholly inside exactly when all eight of
            // its corners pass Inside.
            var corners = box.GetCorners();
            foreach (var c in corners)
            {
                if (!Inside(c))
                    return false;
            }
            return true;
        }

        //!< Clip polygon to frustum
        public List<Double3> ClipPolygon(List<Double3> src)
        {
            // Sutherland-Hodgman clipping: the polygon is clipped against each of the six planes
            // in turn, and the output for one plane feeds the next.
            for (var c = 0; c < 6; c++)
            {
                // Fewer than three vertices enclose no area, so clipping stops early and the list
                // is cleared below.
                if (src.Count < 3)
                    break;
                var n = normal_near;
                var d = near_d;
                switch (c)
                {
                    case 1:
                        n = normal_far;
                        d = far_d;
                        break;
                    case 2:
                        n = normal_top;
                        d = top_d;
                        break;
                    case 3:
                        n = normal_bottom;
                        d = bottom_d;
                        break;
                    case 4:
                        n = normal_left;
                        d = left_d;
                        break;
                    case 5:
                        n = normal_right;
                        d = right_d;
                        break;
                }

                var res = new List<Double3>();

                // Starting from the last vertex makes the closing edge, from last back to first,
                // part of the walk.
                var vertexprevious = src[src.Count - 1];
                var signprevious = vertexprevious.Dot(n) - d;
                foreach (var vertexcurrent in src)
                {
                    var signcurrent = vertexcurrent.Dot(n) - d;
                    // A strict sign change means the edge crosses the plane; a vertex lying
                    // exactly on the plane, with sign 0, adds no intersection point.
                    if (Math.Sign(signprevious) * Math.Sign(signcurrent) < 0)
                    {
                        //!< Add the intersection point with the plane
                        var f = signprevious / (signprevious - signcurrent);
                        // f is the fraction along the edge where the signed distance reaches zero:
                        // previous -2 and current 6 give f = -2 / -8 = 0.25, a quarter of the way
                        // from the previous vertex.
                        res.Add(vertexprevious * (1 - f) + vertexcurrent * f);
                    }
                    // Vertices lying exactly on the plane are kept as well.
                    if (signcurrent <= 0) //!< Keep vertex inside
                    {
                        res.Add(vertexcurrent);
                    }
                    vertexprevious = vertexcurrent;
                    signprevious = signcurrent;
                }
                src = res;
            }
            // Fewer than three vertices is returned as an empty list; if the input itself was that
            // short, it is the caller's own list that gets cleared.
            if (src.Count < 3)
                src.Clear();
            return src;
        }

        /// <summary>
        /// Leaves all fields at their defaults; SetFrustum and then SetView must run before any
        /// test gives meaningful results.
        /// </summary>
        public ViewFrustum()
        {
        }
    }
}
