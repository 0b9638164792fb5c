/*
 * Ray hit tests against a triangle and an axis-aligned box, with Ray.Point as origin and
 * Ray.Normal as direction. The triangle tests solve for two barycentric weights and the distance
 * along the ray in one pass. The box keeps its local bounds in Min and Max, and Transform must run
 * before IntersectsWith, which reads only the world bounds CurrentMin and CurrentMax.
 */
using Sce.PlayStation.Core;
using System;
using System.Linq;

namespace LorvaRia {
    public struct Triangle {
        public Vector3 PointA, PointB, PointC;

        /// <summary>
        /// Example: A(0,0,0), B(1,0,0), C(0,1,0) and a ray from (0.25,0.25,1) along (0,0,-1) give
        /// det 1, dt 0.25, d 0.25 and d2x 1, so the ray hits.
        /// </summary>
        public bool IntersectsWith(ref Ray Ray) {
            Vector3 ab, ac, qmp, n;
            Vector3.Subtract(ref PointB, ref PointA, out ab);
            Vector3.Subtract(ref PointC, ref PointA, out ac);

            Vector3.Cross(ref Ray.Normal, ref ac, out qmp);
            float det = Vector3.Dot(ref ab, ref qmp);
            // det is the triple product of the edges and the ray direction; near zero means the
            // ray runs parallel to the plane and has no single hit.
            if (det > -float.Epsilon && det < float.Epsilon) return false;
            float idet = 1.0f / det;

            Vector3.Subtract(ref Ray.Point, ref PointA, out n);

            float d, dt;
            dt = Vector3.Dot(ref n, ref qmp);
            dt *= idet;
            if (dt < 0.0f || dt > 1.0f) return false;

            Vector3.Cross(ref n, ref ab, out qmp);

            d = Vector3.Dot(ref Ray.Normal, ref qmp);
            d *= idet;
            // dt and d are the weights of edges ab and ac; each must be non-negative and their sum
            // at most 1 for the point to lie inside the triangle.
            if (d < 0.0f || dt + d > 1.0f) return false;

            float d2x = Vector3.Dot(ref ac, ref qmp);
            d2x *= idet;
            // d2x is the distance along the ray in units of Ray.Normal; only hits strictly ahead
            // of the origin count.
            if (d2x > 0.0f) return true;
            else return false;
        }
        /// <summary>
        /// Same test as IntersectsWith, also returning the point; on a miss Intersection stays the
        /// zero vector. For the example above it is (0.25, 0.25, 0).
        /// </summary>
        public bool Intersect(ref Ray Ray, out Vector3 Intersection) {
            Intersection = new Vector3();
            Vector3 ab, ac, qmp, n;
            Vector3.Subtract(ref PointB, ref PointA, out ab);
            Vector3.Subtract(ref PointC, ref PointA, out ac);

            Vector3.Cross(ref Ray.Normal, ref ac, out qmp);
            float det = Vector3.Dot(ref ab, ref qmp);
            if (det > -float.Epsilon && det < float.Epsilon) return false;
            float idet = 1.0f / det;

            Vector3.Subtract(ref Ray.Point, ref PointA, out n);

            float d, dt;
            dt = Vector3.Dot(ref n, ref qmp);
            dt *= idet;
            if (dt < 0.0f || dt > 1.0f) return false;

            Vector3.Cross(ref n, ref ab, out qmp);

            d = Vector3.Dot(ref Ray.Normal, ref qmp);
            d *= idet;
            if (d < 0.0f || dt + d > 1.0f) return false;

            float d2x = Vector3.Dot(ref ac, ref qmp);
            d2x *= idet;
            if (d2x > 0.0f) {
                Vector3.Multiply(ref Ray.Normal, d2x, out Intersection);
                Vector3.Add(ref Intersection, ref Ray.Point, out Intersection);
                return true;
            }
            else return false;
        }
    }
    public struct AABB {
        public Vector3 Max, Min;
        public Vector3 CurrentMin, CurrentMax;

        public bool IntersectsWith(ref Ray Ray) {
            // A ray starting inside or on the box counts as a hit whatever its direction.
            if (Ray.Point.X >= CurrentMin.X && Ray.Point.X <= CurrentMax.X && Ray.Point.Y >= CurrentMin.Y && Ray.Point.Y <= CurrentMax.Y && Ray.Point.Z >= CurrentMin.Z && Ray.Point.Z <= CurrentMax.Z) return true;//Si el punto está dentro del cuadro
            else {//Sino, buscamos si crea un colision desde afuera
                // Each component becomes the ray distance to the box face on the side where the
                // origin lies outside; -1 marks an axis the origin is already within, or one the
                // ray does not move along.
                Vector3 tmin = new Vector3(-1, -1, -1);
                if (Ray.Point.X < CurrentMin.X && Ray.Normal.X != 0) tmin.X = (CurrentMin.X - Ray.Point.X) / Ray.Normal.X;
                else if (Ray.Point.X > CurrentMax.X && Ray.Normal.X != 0) tmin.X = (CurrentMax.X - Ray.Point.X) / Ray.Normal.X;
                if (Ray.Point.Y < CurrentMin.Y && Ray.Normal.Y != 0) tmin.Y = (CurrentMin.Y - Ray.Point.Y) / Ray.Normal.Y;
                else if (Ray.Point.Y > CurrentMax.Y && Ray.Normal.Y != 0) tmin.Y = (CurrentMax.Y - Ray.Point.Y) / Ray.Normal.Y;
                if (Ray.Point.Z < CurrentMin.Z && Ray.Normal.Z != 0) tmin.Z = (CurrentMin.Z - Ray.Point.Z) / Ray.Normal.Z;
                else if (Ray.Point.Z > CurrentMax.Z && Ray.Normal.Z != 0) tmin.Z = (CurrentMax.Z - Ray.Point.Z) / Ray.Normal.Z;
                //eje x
                float tdato;
                // The largest distance picks the face the ray enters through, and the point there
                // must lie within the other two slabs. Example: box 0..1 on all axes, origin
                // (-1,0.5,0.5), direction (1,0,0) gives tmin.X 1, and at that distance Y and Z are
                // 0.5, so it hits.
                if (tmin.X >= tmin.Y && tmin.X >= tmin.Z) {
                    // A negative largest distance means the ray moves away from every face it is
                    // outside of, so it misses.
                    if (tmin.X < 0) return false;
                    tdato = Ray.Point.Z + tmin.X * Ray.Normal.Z;
                    if (tdato < CurrentMin.Z || tdato > CurrentMax.Z) return false;
                    tdato = Ray.Point.Y + tmin.X * Ray.Normal.Y;
                    if (tdato < CurrentMin.Y || tdato > CurrentMax.Y) return false;
                    return true;
                }
                else if (tmin.Y >= tmin.X && tmin.Y >= tmin.Z) {
                    if (tmin.Y < 0) return false;
                    tdato = Ray.Point.Z + tmin.Y * Ray.Normal.Z;
                    if (tdato < CurrentMin.Z || tdato > CurrentMax.Z) return false;
                    tdato = Ray.Point.X + tmin.Y * Ray.Normal.X;
                    if (tdato < CurrentMin.X || tdato > CurrentMax.X) return false;
                    return true;
                }
                else {
                    if (tmin.Z < 0) return false;
                    tdato = Ray.Point.X + tmin.Z * Ray.Normal.X;
                    if (tdato < CurrentMin.X || tdato > CurrentMax.X) return false;
                    tdato = Ray.Point.Y + tmin.Z * Ray.Normal.Y;
                    if (tdato < CurrentMin.Y || tdato > CurrentMax.Y) return false;
                    return true;
                }
            }
        }


        /// <summary>
        /// All eight corners are transformed and sorted per axis, so the world box encloses a
        /// rotated box and CurrentMin &lt;= CurrentMax holds even under a mirroring matrix.
        /// </summary>
        public void Transform(ref Matrix4 World) {
            Vector3 tmp1 = World.TransformPoint(Max);
            Vector3 tmp2 = World.TransformPoint(Min);
            CurrentMax.X = Math.Max(tmp1.X, tmp2.X);
            CurrentMax.Y = Math.Max(tmp1.Y, tmp2.Y);
            CurrentMax.Z = Math.Max(tmp1.Z, tmp2.Z);

            CurrentMin.X = Math.Min(tmp1.X, tmp2.X);
            CurrentMin.Y = Math.Min(tmp1.Y, tmp2.Y);
            CurrentMin.Z = Math.Min(tmp1.Z, tmp2.Z);
            // The six other corners widen the box
            for (int i = 1; i < 7; i++) {
                // Bits 0, 1 and 2 of i choose Max over Min for X, Y and Z; i = 3 gives (Max.X,
                // Max.Y, Min.Z). The corners for i = 0 and 7 are Min and Max, handled above.
                tmp1 = World.TransformPoint(new Vector3((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z));
                CurrentMax.X = Math.Max(CurrentMax.X, tmp1.X);
                CurrentMax.Y = Math.Max(CurrentMax.Y, tmp1.Y);
                CurrentMax.Z = Math.Max(CurrentMax.Z, tmp1.Z);
                CurrentMin.X = Math.Min(CurrentMin.X, tmp1.X);
                CurrentMin.Y = Math.Min(CurrentMin.Y, tmp1.Y);
                CurrentMin.Z = Math.Min(CurrentMin.Z, tmp1.Z);
            }
        }
    }
}
