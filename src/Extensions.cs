using Sce.PlayStation.Core;
using System;
using System.Linq;

namespace LorvaRia {
    /// <summary>
    /// Small geometry helpers shared across the game.
    /// </summary>
    public static class Extensions {
        /// <summary>
        /// Builds the rotation from one trackball vector toward another. For example, a difference
        /// of length 2 gives 2/4 = 0.5, asin 0.5 = pi/6, and an angle of pi/3.
        /// </summary>
        public static Quaternion TrackballRotate(Vector3 from, Vector3 destination) {
            //Get the axis
            Vector3 axis = Vector3.Cross(from, destination);

            //Get the difference between the two vectors
            Vector3 difference = from - destination;

            //Calculate the angular value
            float angle = ((difference.Length() / 2f) * 0.5f);

            //Make sure it doesnt go out of bounds
            if (angle > 1) angle = 1;
            // Asin needs its argument in [-1,1].
            if (angle < -1) angle = -1;

            //Calculate the angle
            float a = 2 * (float)Math.Asin(angle);

            //Create the rotation quaternion.
            return Quaternion.RotationAxis(axis, a);
        }
        /// <summary>
        /// Edges that only touch count as overlapping, because the comparisons are strict.
        /// </summary>
        public static bool Intersects(this Rectangle r1, Rectangle r2) {
            return !((r2.X > r1.X + r1.Width) || (r2.X + r2.Width < r1.X) || (r2.Y > r1.Y + r1.Height) || (r2.Y + r2.Height < r1.Y));
        }
    }
}
