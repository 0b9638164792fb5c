/*
 * Value types for picking and plane tests: Sphere is tested against a Ray, and Plane gives signed
 * distances, projections and ray intersections. The sphere and projection math assumes that
 * Ray.Normal has unit length, which the Ray constructors ensure unless AlreadyNormalized is passed
 * as true.
 */
using System;
using Sce.PlayStation.Core;

namespace LorvaRia {
    public struct Sphere {
        public Vector3 Center;
        public float Radius, CurrentRadius;
        public bool IntersectsWith(ref Ray Ray) {
            Vector3 q;
            Vector3.Subtract(ref Center, ref Ray.Point, out q);
            // c is the center's distance along the ray and d the squared distance from the center
            // to the line, so a center behind the start misses even if the start lies inside. For
            // center (0,0,5) and a ray from the origin along +Z, c is 5 and d is 0.
            float c = Vector3.Dot(ref q, ref Ray.Normal);
            if (c < 0f) return false;
            float d = Vector3.Dot(q, q) - c * c;
            return (d <= CurrentRadius * CurrentRadius);
        }
        public float IntersectDistance(ref Ray Ray) {
            Vector3 q;
            Vector3.Subtract(ref Center, ref Ray.Point, out q);
            float c = Vector3.Dot(ref q, ref Ray.Normal);
            if (c < 0f) return -1f;
            float d = Vector3.Dot(q, q) - c * c;
            if (d > CurrentRadius * CurrentRadius) return -1f;
            // A hit gives the distance from the ray start to the center, not to the surface; a
            // miss gives -1.
            return (Center - Ray.Point).Length();
        }
    }
    public struct Ray {
        public Vector3 Point, Normal;
        public Ray(ref Vector3 Point, ref Vector3 Normal, bool AlreadyNormalized) {
            this.Point = Point;
            this.Normal = Normal;
            if (!AlreadyNormalized) this.Normal = this.Normal.Normalize();
        }
        public Ray(ref Vector3 PointA, ref Vector3 PointB) {
            Point = PointA;
            Vector3.Subtract(ref PointB, ref PointA, out Normal);
            Normal = Normal.Normalize();
        }
        public Vector3 ProjectPointOnLine(Vector3 Point) {
            Point = (Point - this.Point).ProjectOnNormal(ref Normal);
            Vector3.Add(ref this.Point, ref Point, out Point);
            return Point;
        }
        public static void ProjectPointOnLine(ref Ray Ray, ref Vector3 Point, out Vector3 Result) {
            Result = (Point - Ray.Point).ProjectOnNormal(ref Ray.Normal);
            Vector3.Add(ref Ray.Point, ref Result, out Result);
        }
        public float LineDistance(Vector3 Point) {
            Vector3 onLine = ProjectPointOnLine(Point);
            Vector3.Subtract(ref Point, ref onLine, out Point);
            return Point.Length();
        }
        public float RayDistance(Vector3 Point) {
            // A point behind the start gives minus its distance to the start: for a ray from the
            // origin along +X, (-3,4,0) gives -5, while (3,4,0) gives 4.
            float hyp = Vector3.Dot(Point - this.Point, Normal);
            if (hyp < 0f) {
                Vector3.Subtract(ref Point, ref this.Point, out Point);
                return -Point.Length();
            }
            return LineDistance(Point);
        }
    }
    public struct Plane {
        public Vector3 Normal;
        public float Distance;
        public Vector3 Point;
        /// <summary>
        /// The normal is (B-A)×(C-A), so the corner order picks the positive side; Distance makes
        /// DistanceToPoint(PointA) zero.
        /// </summary>
        public Plane(ref Vector3 PointA, ref Vector3 PointB, ref Vector3 PointC) {
            Vector3 A = PointB - PointA;
            Vector3 B = PointC - PointA;
            Vector3.Cross(ref A, ref B, out Normal);
            Normal = Normal.Normalize();
            Point = PointA;
            Vector3 minusNormal = Normal * -1f;
            Distance = Vector3.Dot(ref minusNormal, ref PointA);
        }
        /// <summary>
        /// Normal is stored as given, so distances are true lengths only for a unit normal.
        /// </summary>
        public Plane(ref Vector3 Normal, ref Vector3 Point) {
            this.Normal = Normal;
            Vector3 minusNormal = Normal * -1f;
            Distance = Vector3.Dot(ref minusNormal, ref Point);
            this.Point = Point;
        }
        public float DistanceToPoint(ref Vector3 Point) {
            float d = Vector3.Dot(ref Normal, ref Point);
            d += Distance;
            return d;
        }
        public Vector3 Project(ref Vector3 Point) {
            Vector3 r;
            Vector3 normalDistance = Normal * DistanceToPoint(ref Point);
            Vector3.Subtract(ref Point, ref normalDistance, out r);
            return r;
        }
        public Vector3 Intersection(ref Ray Ray) {
            Vector3 A = Point - Ray.Point;
            // B is the ray parameter where the ray meets the plane; a ray parallel to the plane
            // divides by zero and gives infinite or NaN components.
            float B = Vector3.Dot(Normal, A) / Vector3.Dot(Normal, Ray.Normal);
            return Ray.Point + (Ray.Normal * B);
        }
    }
}
