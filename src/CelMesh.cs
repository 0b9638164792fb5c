/*
 * Sets up a mesh that draws with the cel shader, and recomputes its per-object matrices and bounds
 * only when the object or the camera changed. InitShaders picks the shader. InitParameters binds
 * named shader uniforms to fields and to the Illumination light controller, then seeds default
 * light values. Render refreshes the matrices before handing off to the base mesh render.
 */
using System;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;

namespace LorvaRia
{
	public class CelMesh : Mesh
	{
		protected ShaderParameter<Matrix4> worldViewProjection;
		protected ShaderParameter<Matrix4> world;
		public ShaderParameter<Texture> Texture;

		protected ShaderParameter<Matrix4> worldInverse;
		public LightController Illumination = new LightController();

		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/CelShader.cgx", "/Application/Content/Shaders/CelShader.cgx"));
		}

		public override void InitParameters()
		{
			// Each name must match a uniform in the cel shader; the Cast result is kept so Render
			// and callers can update that uniform through its Value.
			Illumination.LightPosition = parameters["lightPosition"].Cast<Vector3>();
			Illumination.LightColor = parameters["lightColor"].Cast<Vector3>();
			Illumination.AmbientColor = parameters["ambientColor"].Cast<Vector3>();
			worldViewProjection = parameters["worldViewProjection"].Cast<Matrix4>();
			worldInverse = parameters["worldInverse"].Cast<Matrix4>();
			world = parameters["world"].Cast<Matrix4>();
			this.Texture = parameters["colortexture"].Cast<Texture>();

			// The default light sits 20 units above the origin in white, with a dim ambient term
			// of 0.1 per channel.
			Illumination.LightPosition.Value = new Vector3(0.0f, 20.0f, 0.0f);
			Illumination.LightColor.Value = new Vector3(1.0f, 1.0f, 1.0f);
			Illumination.AmbientColor.Value = new Vector3(0.1f, 0.1f, 0.1f);
		}

		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			// UpdateWorld sits on the left of the OR, so it is called every frame; the camera flag
			// only adds recomputation when the view changed.
			if (Transform.UpdateWorld() || CurrentCamera.CameraUpdated)
			{
				// ViewProjection times World gives the combined matrix that takes object-space
				// positions straight to clip space.
				Matrix4.Multiply(ref CurrentCamera.ViewProjection, ref Transform.World, out worldViewProjection.Value);
				world.Value = Transform.World;
				// The inverse is recomputed together with the world matrix, so the two uniforms
				// never fall out of step.
				Matrix4.Inverse(ref Transform.World, out worldInverse.Value);

				// Transforming the origin gives the mesh origin's world position, which becomes
				// the sphere centre.
				BoundingSphere.Center = Matrix4.TransformPoint(world.Value, Vector3.Zero);
				// The largest scale axis is used, so a non-uniform scale still gives a sphere
				// that encloses the mesh.
				BoundingSphere.CurrentRadius = Math.Max(Math.Max(Transform.Scale.X, Transform.Scale.Y), Transform.Scale.Z) * BoundingSphere.Radius;

				// The box is transformed only when useBB is set.
				if (useBB)
					BoundingBox.Transform(ref Transform.World);
			}

			base.Render(CurrentCamera, Context);
		}
	}
}
