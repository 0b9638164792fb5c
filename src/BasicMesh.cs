/*
 * Draws a textured mesh with the basic shader. Render rebuilds the world-view-projection matrix,
 * the world inverse and the bounds only when the transform or the camera has changed. It then
 * hands the draw to Mesh.Render, which uploads the parameters.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	/// <summary>
	/// Textured mesh with the basic shader.
	/// </summary>
	public class BasicMesh : Mesh
	{
		public ShaderParameter<Texture> Texture;
		protected ShaderParameter<Matrix4> worldViewProjection;
		protected ShaderParameter<Matrix4> worldInverse;

		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/BasicShader.cgx", "/Application/Content/Shaders/BasicShader.cgx"));
		}

		public override void InitParameters()
		{
			// Runs from the Mesh constructor after InitShaders, so parameters is already set.
			worldViewProjection = parameters["worldViewProjection"].Cast<Matrix4>();
			worldInverse = parameters["worldInverse"].Cast<Matrix4>();
			Texture = parameters["colortexture"].Cast<Texture>();
		}

		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			// Update transform
			if (Transform.UpdateWorld() || CurrentCamera.CameraUpdated)
			{
				Matrix4.Multiply(ref CurrentCamera.ViewProjection, ref Transform.World, out worldViewProjection.Value);
				worldInverse.Value = Transform.World.Inverse();

				BoundingSphere.Center = Matrix4.TransformPoint(Transform.World, Vector3.Zero);
				// Multiplying the base radius by the largest axis scale keeps the sphere enclosing
				// under uneven scaling: a scale of (2,1,3) and a radius of 1.41 give 4.24.
				BoundingSphere.CurrentRadius = Math.Max(Math.Max(Transform.Scale.X, Transform.Scale.Y), Transform.Scale.Z) * BoundingSphere.Radius;
				if (useBB) BoundingBox.Transform(ref Transform.World);
			}

			base.Render(CurrentCamera, Context);
		}
	}
}
