/*
 * Draws a glow shell that is added onto the framebuffer. InitParameters only binds the uniform
 * handles, so C, P and HaloColor keep their zero defaults until the caller sets them. Render
 * refreshes the matrices, the bounds and a unit vector toward the camera when the transform or
 * camera changes. It then draws with additive blending.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class HaloMesh : Mesh
	{
		private ShaderParameter<Matrix4> world;
		private ShaderParameter<Matrix4> worldViewProjection;
		
		private ShaderParameter<Vector3> cameraNormal;
		
		public ShaderParameter<float>	C;
		public ShaderParameter<float>	P;
		public ShaderParameter<Vector3>	HaloColor;
		
		public override void InitParameters()
		{
			worldViewProjection = parameters		["worldViewProjection"].Cast<Matrix4>();
			world				= parameters					["world"].Cast<Matrix4>();
			cameraNormal 		= parameters				["cameraNormal"].Cast<Vector3>();
			C	 				= parameters							["c"].Cast<float>();
			P	 				= parameters							["p"].Cast<float>();
			HaloColor 			= parameters					["haloColor"].Cast<Vector3>();
		}

		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/HaloShader.cgx", "/Application/Content/Shaders/HaloShader.cgx"));
		}
		
		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			// Update transform
			if( Transform.UpdateWorld() || CurrentCamera.CameraUpdated )
			{
				Matrix4.Multiply(ref CurrentCamera.ViewProjection, ref Transform.World, out worldViewProjection.Value);
				world.Value = Transform.World;
				
				BoundingSphere.Center = Matrix4.TransformPoint(world.Value, Vector3.Zero);
				BoundingSphere.CurrentRadius = Math.Max(Math.Max(Transform.Scale.X, Transform.Scale.Y), Transform.Scale.Z) * BoundingSphere.Radius;
				
				// Measured from the transformed bounding-sphere centre, so it uses the centre
				// computed just above.
				Vector3 CameraNormal 		= CurrentCamera.Position - BoundingSphere.Center;
				cameraNormal.Value 			= CameraNormal.Normalize();
				
				if( useBB ) BoundingBox.Transform( ref Transform.World );
			}
			
			Context.Enable(EnableMode.Blend);
			// One/One adds the halo's colour to what is already drawn, so it can only brighten the
			// scene.
			Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.One);

			
			base.Render(CurrentCamera, Context);
			
			

			// Blending is switched off afterwards rather than put back to its earlier state.
			Context.Disable(EnableMode.Blend);
		}
	}
}
