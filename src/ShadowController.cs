/*
 * Builds a planar shadow projection matrix that flattens geometry onto a plane as seen from a
 * point light. The light position and plane are stored as 4-vectors and their setters only mark
 * the matrix as stale. Update rebuilds ShadowMatrix only when something has changed and reports
 * whether it did.
 */
using Sce.PlayStation.Core;

namespace LorvaRia
{
	public class ShadowController
	{
		/// <summary>
		/// W stays 1 because SetLightPosition writes only X, Y and Z, so the light is always
		/// handled as a point.
		/// </summary>
		private Vector4 lightVector = new Vector4(0, 0, 0, 1);
		/// <summary>
		/// The default plane has normal (0,1,0) and distance 0.
		/// </summary>
		private Vector4 planeVector = new Vector4(0, 1, 0, 0);
		private bool needsUpdate = true;
		public Matrix4 ShadowMatrix = Matrix4.Identity;
		public ShadowController ()
		{
		}
		
		public void SetLightPosition( ref Vector3 Position) {
			this.lightVector.X = Position.X;
			this.lightVector.Y = Position.Y;
			this.lightVector.Z = Position.Z;
			needsUpdate = true;
		}
		
		public void SetPlane( ref Plane NewPlane) {
			this.planeVector = new Vector4( NewPlane.Normal, NewPlane.Distance);
			needsUpdate = true;
		}
		
		public bool Update() {
			if(!needsUpdate)
				return false;
			
			// Each element is dot on the diagonal minus the product of one plane component and one
			// light component, so the matrix is dot times identity minus the outer product of the
			// two vectors.
			float dot = Vector4.Dot( this.planeVector, this.lightVector);
			ShadowMatrix.M11 = dot - this.lightVector.X * this.planeVector.X;
			ShadowMatrix.M21 = 0.0f - this.lightVector.X * this.planeVector.Y;
			ShadowMatrix.M31 = 0.0f - this.lightVector.X * this.planeVector.Z;
			ShadowMatrix.M41 = 0.0f - this.lightVector.X * this.planeVector.W;
			
			ShadowMatrix.M12 = 0.0f - this.lightVector.Y * this.planeVector.X;
			ShadowMatrix.M22 = dot - this.lightVector.Y * this.planeVector.Y;
			ShadowMatrix.M32 = 0.0f - this.lightVector.Y * this.planeVector.Z;
			ShadowMatrix.M42 = 0.0f - this.lightVector.Y * this.planeVector.W;
			
			ShadowMatrix.M13 = 0.0f - this.lightVector.Z * this.planeVector.X;
			ShadowMatrix.M23 = 0.0f - this.lightVector.Z * this.planeVector.Y;
			ShadowMatrix.M33 = dot - this.lightVector.Z * this.planeVector.Z;
			ShadowMatrix.M43 = 0.0f - this.lightVector.Z * this.planeVector.W;
			
			ShadowMatrix.M14 = 0.0f - this.lightVector.W * this.planeVector.X;
			ShadowMatrix.M24 = 0.0f - this.lightVector.W * this.planeVector.Y;
			ShadowMatrix.M34 = 0.0f - this.lightVector.W * this.planeVector.Z;
			ShadowMatrix.M44 = dot - this.lightVector.W * this.planeVector.W;
			
			needsUpdate = false;
			return true;
		}
	}
}
