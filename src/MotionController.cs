/*
 * Drags meshes in 3D from touch coordinates. Both controllers keep a list of pickable meshes;
 * Begin casts the camera's picking ray and picks the mesh whose bounding sphere is hit nearest,
 * then Move repositions that mesh until End clears the pick. PerspectivePickMotionController keeps
 * the mesh at the screen depth it had when picked, while PerspectivePlanePickMotionController
 * slides it across a fixed plane. Move changes nothing and returns false unless the last Begin
 * picked a mesh.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace LorvaRia
{
    public class PerspectivePickMotionController {
        private Camera viewCamera;
        private float baseDist;
        private Mesh pickedObject;
        private List<Mesh> pickableObjects = new List<Mesh>();

        public PerspectivePickMotionController(Camera ViewCamera) {
            this.viewCamera = ViewCamera;
        }

        public void AddObject(Mesh Object) {
            this.pickableObjects.Add(Object);
        }
        public void RemoveObject(Mesh Object) {
            this.pickableObjects.Remove(Object);
        }

        public bool Begin(ref Vector2 ScreenCoordinates) {
            this.pickedObject = null;
            Ray ray;
            this.viewCamera.ComputePickingRay(ScreenCoordinates.X, ScreenCoordinates.Y, out ray);
            float minDist = float.MaxValue;
            for(int i = 0; i < pickableObjects.Count; i++) {
                Mesh t = pickableObjects[i];
                float d = t.BoundingSphere.IntersectDistance(ref ray);
                // Distances of -1 or less count as misses; the strict < keeps the earlier mesh in
                // the list when two hits are equally near.
                if(d > -1.0f && d < minDist) {
                    minDist = d;
                    // The depth comes from the mesh's transform position, not the hit point, and
                    // is overwritten for each nearer candidate, so it ends up matching the picked
                    // mesh.
                    Vector3 screenPos = this.viewCamera.WorldToScreen(ref t.Transform.Position);
                    this.baseDist = screenPos.Z;
                    this.pickedObject = t;
                }
            }
            return (this.pickedObject != null);
        }

        public bool Move(ref Vector2 ScreenCoordinates) {
            if(this.pickedObject == null)
                return false;
            // Unprojecting the touch at the stored depth keeps the mesh at the same depth into the
            // screen; the mesh's position itself, not the point where it was touched, moves under
            // the finger.
            Vector3 pos = new Vector3(ScreenCoordinates.X, ScreenCoordinates.Y, this.baseDist);
            pos = this.viewCamera.ScreenToWorld(ref pos);
            this.pickedObject.Transform.Place(ref pos);
            return true;
        }
        public void End() {
            this.pickedObject = null;
        }
    }
    public class PerspectivePlanePickMotionController {
        /// <summary>
        /// The fixed plane, set in the constructor, that picked meshes slide across.
        /// </summary>
        private Plane plane;
        private Camera viewCamera;
        private Mesh pickedObject;
        private List<Mesh> pickableObjects = new List<Mesh>();
        public PerspectivePlanePickMotionController(Camera ViewCamera, ref Plane DisplacementPlane) {
            this.viewCamera = ViewCamera;
            this.plane = DisplacementPlane;
        }
        public void AddObject(Mesh Object) {
            this.pickableObjects.Add(Object);
        }
        public void RemoveObject(Mesh Object) {
            this.pickableObjects.Remove(Object);
        }
        /// <summary>
        /// Picking is the same as in the other controller but stores no depth, since Move uses the
        /// plane instead.
        /// </summary>
        public bool Begin(ref Vector2 ScreenCoordinates) {
            this.pickedObject = null;
            Ray ray;
            this.viewCamera.ComputePickingRay(ScreenCoordinates.X, ScreenCoordinates.Y, out ray);
            float minDist = float.MaxValue;
            for(int i = 0; i < pickableObjects.Count; i++) {
                Mesh t = pickableObjects[i];
                float d = t.BoundingSphere.IntersectDistance(ref ray);
                if(d > -1.0f && d < minDist) {
                    minDist = d;
                    this.pickedObject = t;
                }
            }
            return (this.pickedObject != null);
        }
        public bool Move(ref Vector2 ScreenCoordinates) {
            if(this.pickedObject == null)
                return false;
            Ray ray;
            this.viewCamera.ComputePickingRay(ScreenCoordinates.X, ScreenCoordinates.Y, out ray);
            // The mesh's position is set to where the touch ray meets the plane, wherever the mesh
            // was when picked.
            Vector3 pos = this.plane.Intersection(ref ray);
            this.pickedObject.Transform.Place(ref pos);
            return true;
        }
        public void End() {
            this.pickedObject = null;
        }
    }
}
