/*
 * Projects a vector onto a direction: Project normalizes the direction first, while
 * ProjectOnNormal needs a unit one. Projecting (3,4,0) onto (2,0,0) gives (3,0,0) with Project but
 * (12,0,0) with ProjectOnNormal.
 */
using System;
using Sce.PlayStation.Core;

namespace LorvaRia {
    public static class Vector3Extensions {
        public static Vector3 Project(this Vector3 Point, ref Vector3 Vector) {
            Vector3 normV = Vector3.Normalize(Vector);
            float point_length = Vector3.Dot(ref Point, ref normV);
            Vector3.Multiply(ref normV, point_length, out normV);
            return normV;
        }
        public static Vector3 ProjectOnNormal(this Vector3 Point, ref Vector3 Normal) {
            float point_length = Vector3.Dot(ref Point, ref Normal);
            Vector3.Multiply(ref Normal, point_length, out Point);
            return Point;
        }
    }
}
