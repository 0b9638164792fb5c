/*
 * Keeps a look-at camera's position and target and derives from them its view, projection and
 * view-projection matrices and a culling frustum. Every mutator ends in UpdateMatrix, which sets
 * CameraUpdated; EndFrame clears that flag, so it marks a change made since the last EndFrame.
 * Strafe and Zoom scale their moves by the distance to the target, and the picking and conversion
 * methods map between pixels in ViewportBounds and world space.
 */
using System;
using Sce.PlayStation.Core;

namespace LorvaRia {
    /// <summary>
    /// Bounds on the target's X and Z, enforced only by Strafe.
    /// </summary>
    public class StrafeLimits {
        public StrafeLimits() {}
        public float XMax, ZMax, XMin, ZMin;
    }
    public sealed class Camera {
        public Vector3 Position, Target;
        public Matrix4 View, Projection, ViewProjection;
        public Vector2 ViewportBounds;
        public StrafeLimits Limits = null;
        public bool CameraUpdated;
        public Frustum CameraFrustum;
        public Camera(Vector3 Position, Vector3 Target, Vector2 ViewportBounds) {
            this.ViewportBounds = ViewportBounds;
            // The frustum must exist before Change, because UpdateMatrix calls
            // CameraFrustum.LookAt.
            CameraFrustum = new Frustum(0.3926991f, ViewportBounds.X / ViewportBounds.Y, 1f, 32000f, Position, Target);
            Change(ref Position, ref Target);
            CameraUpdated = true;
        }
        public void Change(ref Vector3 Position, ref Vector3 Target) {
            this.Position = Position;
            this.Target = Target;
            UpdateMatrix();
        }
        public void Translate(ref Vector3 Displacement) {
            Vector3.Add(ref Displacement, ref Position, out Position);
            Vector3.Add(ref Displacement, ref Target, out Target);
            UpdateMatrix();
        }
        public void Strafe(ref Vector2 delta) {
            Vector3 direction = Target - Position;
            float dir_len = direction.Length();
            direction = direction.Normalize();
            // The X-axis move goes sideways, along the right vector on the XZ plane; the Y-axis
            // move goes along the direction flattened onto that plane.
            Vector3 right = Vector3.Cross(direction, Vector3.UnitY);
            // For unit direction d, right is (-d.z, 0, d.x) and forward is (d.x, 0, d.z), so both
            // have the length of d's horizontal part: a level view at distance 50 with delta.X 0.1
            // moves 5 units, and a steeper view moves less.
            Vector3 forward = Vector3.Cross(Vector3.UnitY, right);
            Position.X += (right.X * delta.X * dir_len);
            Position.Z += (right.Z * delta.X * dir_len);
            Target.X += (right.X * delta.X * dir_len);
            Target.Z += (right.Z * delta.X * dir_len);
            Position.X += (forward.X * delta.Y * dir_len);
            Position.Z += (forward.Z * delta.Y * dir_len);
            Target.X += (forward.X * delta.Y * dir_len);
            Target.Z += (forward.Z * delta.Y * dir_len);
            if (Limits != null) {
                // The target is pushed back inside the limits and the eye moves by the same
                // offset: Target.X 105 with XMax 100 gives an xOffset of -5 for both.
                float xOffset = Target.X < Limits.XMin ? Limits.XMin - Target.X : Target.X > Limits.XMax ? Limits.XMax - Target.X : 0f;
                float zOffset = Target.Z < Limits.ZMin ? Limits.ZMin - Target.Z : Target.Z > Limits.ZMax ? Limits.ZMax - Target.Z : 0f;
                Target.X += xOffset;
                Position.X += xOffset;
                Target.Z += zOffset;
                Position.Z += zOffset;
            }
            UpdateMatrix();
        }
        public void Zoom(float Amount) {
            Vector3 direction = Target - Position;
            float dir_len = direction.Length();
            direction = direction.Normalize();
            Vector3 new_amount = direction * Amount * dir_len;
            // Amount is a fraction of the current distance; a positive one moves toward the target
            // but never closer than 2 units. With a distance of 10, Amount 0.5 leaves 5, while 0.9
            // would leave 1 and is clamped to 2; negative amounts move away without a limit.
            if (dir_len - new_amount.Length() < 2f && Amount > 0f) Position = Target - (direction * 2f);
            else Position += (direction * Amount * dir_len);
            UpdateMatrix();
        }
        /// <summary>
        /// None of these is normalized; the length of Front is the distance to the target.
        /// </summary>
        public Vector3 Front { get { return Target - Position; } }
        public Vector3 Right { get { return Vector3.Cross(Front, Vector3.UnitY); } }
        public Vector3 Up { get { return Vector3.Cross(Right, Front); } }
        private void UpdateMatrix() {
            View = Matrix4.LookAt(Position, Target, Vector3.UnitY);
            Projection = Matrix4.Perspective(0.3926991f, ViewportBounds.X / ViewportBounds.Y, 1f, 1000000f);
            ViewProjection = Projection * View;
            CameraFrustum.LookAt(ref Position, ref Target);
            CameraUpdated = true;
        }
        public void EndFrame() {
            CameraUpdated = false;
        }
		public void ComputePickingRay(float X, float Y, out Ray Ray) {
            // Pixel coordinates become -1..1 with Y flipped: on a 960-wide viewport X 480 maps to
            // 0, and Y 0 maps to 1.
            X = (2.0f * X) / ViewportBounds.X - 1.0f;
            Y = 1.0f - (2.0f * Y) / ViewportBounds.Y;
			Vector3 front = this.Target - this.Position;
            front = front.Normalize();
            Vector3 right = Vector3.Cross(front, Vector3.UnitY);
            right = right.Normalize();
            Vector3 up = Vector3.Cross(right, front);
            up = up.Normalize();
            float hNear = (float)Math.Tan(CameraFrustum.fov / 2f) * CameraFrustum.nearDist;
            float wNear = hNear * CameraFrustum.ratio;
			up = up * hNear;
			right = right * wNear;
			// The ray starts on the near plane under the pixel, using the frustum's half-sizes,
			// and Ray normalizes the direction from the eye.
			Vector3 nearPoint = (((this.Position + (front * CameraFrustum.nearDist)) + (right * X)) + (up * Y));
            Vector3 direction = nearPoint - this.Position;
            Ray = new Ray(ref nearPoint, ref direction, false);
		}
        public Vector3 WorldToScreen(ref Vector3 Position) {
            Vector4 vector = new Vector4(Position, 1f);
            Vector4 newPosition;
            ViewProjection.Transform(ref vector, out newPosition);
            // Divides by W and maps -1..1 to pixels with Y flipped; Z carries W rather than a
            // depth-buffer value.
            newPosition.X = ((newPosition.X * 0.5f / newPosition.W) + 0.5f) * ViewportBounds.X;
            newPosition.Y = (1f - ((newPosition.Y * 0.5f / newPosition.W) + 0.5f)) * ViewportBounds.Y;
            newPosition.Z = newPosition.W;
            return newPosition.Xyz;
        }
        /// <summary>
        /// Position.Z is the view depth, as WorldToScreen gives it; the picking ray starts at the
        /// near distance.
        /// </summary>
        public Vector3 ScreenToWorld (ref Vector3 Position) {
            Ray toScreen;
            ComputePickingRay(Position.X, Position.Y, out toScreen);
            // The eye-to-near-point vector advances nearDist along the view axis, so scaling it by
            // Z / nearDist lands at depth Z: with near 1 and Z 50 it is stretched 50 times.
            return this.Position + (toScreen.Point - this.Position) * (Position.Z / CameraFrustum.nearDist);
        }
    }
}
