/*
 * Models a perspective view volume as six planes and tests spheres against them for culling. The
 * constructor fixes the half-height and half-width of the near and far rectangles. LookAt then
 * rebuilds the camera basis, the eight corners and the planes from an eye and a target, and it
 * must run again whenever the view moves. Intersects reads only those planes, so it reflects the
 * last LookAt call.
 */
using System;
using Sce.PlayStation.Core;

namespace LorvaRia {
    public class Frustum {
        internal float fov, ratio, nearDist, farDist;
        internal float hNear, wNear, hFar, wFar;
        private Plane nearPlane, farPlane, leftPlane, rightPlane, topPlane, bottomPlane;
        internal Vector3 p, l, nc, fc, X, Y, Z;
        internal Vector3 ntl, ntr, nbl, nbr, ftl, ftr, fbl, fbr;
        public Frustum(float FieldOfView, float AspectRatio, float NearDistance, float FarDistance, Vector3 Position, Vector3 Target) {
            fov = FieldOfView;
            ratio = AspectRatio;
            nearDist = NearDistance;
            farDist = FarDistance;
            // Half-sizes grow with distance by tan(fov/2): with fov π/2, ratio 2, near 1 and far
            // 100, hNear is 1, wNear 2, hFar 100 and wFar 200.
            hNear = (float)Math.Tan(fov / 2f) * nearDist;
            wNear = hNear * ratio;
            hFar = (float)Math.Tan(fov / 2f) * farDist;
            wFar = hFar * ratio;
            LookAt(ref Position, ref Target);
        }
        public void LookAt(ref Vector3 Position, ref Vector3 Target) {
            p = Position;
            l = Target;
            // Z points from the target back to the eye, so the view runs along -Z. X comes from
            // crossing world Y with Z, which needs a view direction not parallel to world Y, or
            // the cross product is zero.
            Z = p - l;
            Z = Z.Normalize();
            X = Vector3.Cross(Vector3.UnitY, Z);
            X = X.Normalize();
            Y = Vector3.Cross(Z, X);
            nc = p - (Z * nearDist);
            fc = p - (Z * farDist);
            ntl = nc + (Y * hNear) - (X * wNear);
            ntr = nc + (Y * hNear) + (X * wNear);
            nbl = nc - (Y * hNear) - (X * wNear);
            nbr = nc - (Y * hNear) + (X * wNear);
            ftl = fc + (Y * hFar) - (X * wFar);
            ftr = fc + (Y * hFar) + (X * wFar);
            fbl = fc - (Y * hFar) - (X * wFar);
            fbr = fc - (Y * hFar) + (X * wFar);
            // The order of the three corners sets which side of each plane is positive; Intersects
            // treats the negative side as outside.
            topPlane = new Plane(ref ntr, ref ntl, ref ftl);
            bottomPlane = new Plane(ref nbl, ref nbr, ref fbr);
            leftPlane = new Plane(ref ntl, ref nbl, ref fbl);
            rightPlane = new Plane(ref nbr, ref ntr, ref fbr);
            nearPlane = new Plane(ref ntl, ref ntr, ref nbr);
            farPlane = new Plane(ref ftr, ref ftl, ref fbl);
        }
        public bool Intersects(ref Sphere Item) {
            float distance;
            // A sphere is rejected only when its center lies more than CurrentRadius behind some
            // plane, so one straddling a plane still counts as visible.
            float minDistance = -Item.CurrentRadius;
            distance = nearPlane.DistanceToPoint(ref Item.Center);
            if (distance < minDistance) return false;
            distance = farPlane.DistanceToPoint(ref Item.Center);
            if (distance < minDistance) return false;
            distance = leftPlane.DistanceToPoint(ref Item.Center);
            if (distance < minDistance) return false;
            distance = rightPlane.DistanceToPoint(ref Item.Center);
            if (distance < minDistance) return false;
            distance = topPlane.DistanceToPoint(ref Item.Center);
            if (distance < minDistance) return false;
            distance = bottomPlane.DistanceToPoint(ref Item.Center);
            if (distance < minDistance) return false;
            return true;
        }
    }
}
