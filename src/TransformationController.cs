/*
 * Keeps an object's position, rotation and scale, each with a dirty flag, and rebuilds a World
 * matrix from them on demand. The setters and the Translate, Place, Add and Set methods only store
 * values and raise flags. UpdateWorld recomputes just the flagged matrices, multiplies them as
 * translation * rotation * scale, then puts the parent's World in front. Rotation comes from Euler
 * angles until any quaternion method runs, and from then on the quaternion is always used. A
 * parent must run UpdateWorld before its children in the same pass, because a child rebuilds for a
 * parent change only while the parent's wasUpdated is set.
 */
using System;
using Sce.PlayStation.Core;

namespace LorvaRia {
    public class TransformationController {
        #region Generic Variables
        public Vector3 Position;
        private Matrix4 positionMatrix;
        private bool positionUpdated = false;
        public Vector3 Rotation;
        private Matrix4 rotationMatrix;
        private bool rotationUpdated = false;
        public Vector3 Scale;
        private Matrix4 scaleMatrix;
        private bool scaleUpdated = false;
        #endregion
        #region Variables & variables' properties
        public Matrix4 World;
        public float X {
            get {
                return this.Position.X;
            }
            set {
                this.Position.X = value;
                positionUpdated = true;
            }
        }
        public float Y {
            get {
                return this.Position.Y;
            }
            set {
                this.Position.Y = value;
                positionUpdated = true;
            }
        }
        public float Z {
            get {
                return this.Position.Z;
            }
            set {
                this.Position.Z = value;
                positionUpdated = true;
            }
        }
        public float Pitch {
            get {
                return this.Rotation.X;
            }
            set {
                this.Rotation.X = value;
                rotationUpdated = true;
            }
        }
        /// <summary>
        /// Yaw is kept in Rotation.Z and Roll in Rotation.Y; CreateQuaternion turns Rotation.Z
        /// about the Y axis and Rotation.Y about the Z axis.
        /// </summary>
        public float Yaw {
            get {
                return this.Rotation.Z;
            }
            set {
                this.Rotation.Z = value;
                rotationUpdated = true;
            }
        }
        public float Roll {
            get {
                return this.Rotation.Y;
            }
            set {
                this.Rotation.Y = value;
                rotationUpdated = true;
            }
        }
        public float ScaleX {
            get {
                return this.Scale.X;
            }
            set {
                this.Scale.X = value;
                scaleUpdated = true;
            }
        }
        public float ScaleY {
            get {
                return this.Scale.Y;
            }
            set {
                this.Scale.Y = value;
                scaleUpdated = true;
            }
        }
        public float ScaleZ {
            get {
                return this.Scale.Z;
            }
            set {
                this.Scale.Z = value;
                scaleUpdated = true;
            }
        }
        #endregion
        #region Rotation Functions
        public Quaternion FreeRotation = Quaternion.Identity;
        private bool useFreeRotation = false;
        /// <summary>
        /// UpdateWorld runs first so the current inverse World, including parent and scale, maps
        /// the axis into the object's own frame; the new rotation is then multiplied on the right.
        /// </summary>
        public void RotateInAxis(ref Vector3 Axis, float Angle) {
            UpdateWorld();
            Vector3 new_axis = Matrix4.TransformVector(this.World.Inverse(), Axis);
            Quaternion rot = Quaternion.RotationAxis(new_axis, Angle);
            FreeRotation *= rot;
            // A quaternion with no vector part is replaced by identity before normalizing, which
            // also covers an all-zero product.
            if(FreeRotation.X == 0f && FreeRotation.Y == 0f && FreeRotation.Z == 0f) FreeRotation = Quaternion.Identity;
            else FreeRotation.Normalize();
            useFreeRotation = true;
            rotationUpdated = true;
        }
        public void ApplyRotationCamera(Camera Camera, Vector3 Axis, float Angle) {
            UpdateWorld();
            // The axis is given in camera view space: the inverse View takes it to world space and
            // the inverse World to the object's frame, so UnitY spins the object about the
            // screen's vertical.
            Vector3 normAxis = Matrix4.TransformVector(Camera.View.Inverse(), Axis);
            Vector3 new_axis = Matrix4.TransformVector(this.World.Inverse(), normAxis);
            Quaternion rot = Quaternion.RotationAxis(new_axis, Angle);
            FreeRotation *= rot;
            if(FreeRotation.X == 0f && FreeRotation.Y == 0f && FreeRotation.Z == 0f) FreeRotation = Quaternion.Identity;
            else FreeRotation.Normalize();
            useFreeRotation = true;
            rotationUpdated = true;
        }
        public void ResetFreeRotation() {
            FreeRotation = Quaternion.Identity;
            rotationUpdated = true;
            // useFreeRotation stays set, so this gives an identity rotation instead of going back
            // to the Euler angles.
            useFreeRotation = true;
        }
        public void ApplyQuaternion(ref Quaternion qu) {
            FreeRotation *= qu;
            if(FreeRotation.X == 0f && FreeRotation.Y == 0f && FreeRotation.Z == 0f) FreeRotation = Quaternion.Identity;
            else FreeRotation.Normalize();
            useFreeRotation = true;
            rotationUpdated = true;
        }
        public void SetQuaternion(ref Quaternion qu) {
            FreeRotation = qu;
            if(FreeRotation.X == 0f && FreeRotation.Y == 0f && FreeRotation.Z == 0f) FreeRotation = Quaternion.Identity;
            else FreeRotation.Normalize();
            useFreeRotation = true;
            rotationUpdated = true;
        }
        private Quaternion CreateQuaternion() {
            if (useFreeRotation) return FreeRotation;
            else return Quaternion.RotationAxis(Vector3.UnitY, Rotation.Z) * Quaternion.RotationAxis(Vector3.UnitX, Rotation.X) * Quaternion.RotationAxis(Vector3.UnitZ, Rotation.Y);
        }
        #endregion
        #region SWB
        private bool wasUpdated = false;
        public TransformationController ParentController;
        /// <summary>
        /// Every flag starts raised so the first UpdateWorld builds all three matrices, and Scale
        /// starts at one so World begins as identity.
        /// </summary>
        public TransformationController() {
            Position = Vector3.Zero;
            positionMatrix = Matrix4.Identity;
            positionUpdated = true;
            Rotation = Vector3.Zero;
            rotationMatrix = Matrix4.Identity;
            rotationUpdated = true;
            Scale = Vector3.One;
            scaleMatrix = Matrix4.Identity;
            scaleUpdated = true;
            World = Matrix4.Identity;
        }
        public bool UpdateWorld() {
            // wasUpdated is cleared on each call, so a child sees only the parent's latest result;
            // RotateInAxis and ApplyRotationCamera call UpdateWorld too and clear it.
            wasUpdated = false;
            if (!positionUpdated && !rotationUpdated && !scaleUpdated && (this.ParentController == null || !this.ParentController.wasUpdated)) return false;
            wasUpdated = true;
            if (positionUpdated) {
                Matrix4.Translation(ref Position, out positionMatrix);
                positionUpdated = false;
            }
            if (rotationUpdated) {
                Quaternion qu = CreateQuaternion();
                rotationMatrix = qu.ToMatrix4();
                rotationUpdated = false;
            }
            if (scaleUpdated) {
                scaleMatrix = Matrix4.Scale(Scale);
                scaleUpdated = false;
            }
            // Returns true only when World was rebuilt, and false when nothing here or in the
            // parent changed.
            World = positionMatrix * rotationMatrix * scaleMatrix;
            if(ParentController != null) World = ParentController.World * World;
            return true;
        }
        #endregion
        #region Place Werks
        public void Translate(ref Vector3 Displacement) {
            // World takes the move only at the next UpdateWorld.
            Vector3.Add(ref Position, ref Displacement, out Position);
            positionUpdated = true;
        }
        public void Place(ref Vector3 Position) {
            this.Position = Position;
            positionUpdated = true;
        }
        #endregion
        #region Rotation werks
        public void AddRotation(ref Vector3 Rotation) {
            Vector3.Add(ref Rotation, ref this.Rotation, out this.Rotation);
            rotationUpdated = true;
        }
        public void SetRotation(ref Vector3 Rotation) {
            this.Rotation = Rotation;
            rotationUpdated = true;
        }
        #endregion
        #region Scale werks
        public void AddScale(ref Vector3 Scale) {
            // Scale adds per component: (1,1,1) plus (0.5,0.5,0.5) gives 1.5 on each axis.
            Vector3.Add(ref Scale, ref this.Scale, out this.Scale);
            scaleUpdated = true;
        }
        public void SetScale(ref Vector3 Scale) {
            this.Scale = Scale;
            scaleUpdated = true;
        }
        public void SetScale(float Scale) {
            this.Scale = new Vector3(Scale, Scale, Scale);
            scaleUpdated = true;
        }
        #endregion
    }
}
