/*
 * Draws a light volume that brightens what is behind it. When the transform or camera changes,
 * Render writes the full world-view-projection into the `world` uniform and refreshes the bounds.
 * It then draws with multiplicative-additive blending and depth writes off, and restores both
 * states afterwards.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class VolumetricLightMesh : Mesh
	{
		public ShaderParameter<Vector3> Power;
		
		protected ShaderParameter<Matrix4> world;
		
		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/PowerShader.cgx", "/Application/Content/Shaders/PowerShader.cgx"));
		}
		
		public override void InitParameters()
		{
			world 					= parameters			["world"].Cast<Matrix4>();
			world.Value	 			= Matrix4.Identity;
			
			Power 					= parameters			["power"].Cast<Vector3>();
			// Power starts at half strength on every channel.
			Power.Value				= new Vector3(0.5f,0.5f,0.5f);
		}
		
		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			// Update transform
			if( Transform.UpdateWorld() || CurrentCamera.CameraUpdated )
			{
				// The uniform named world receives ViewProjection × World, not the world matrix
				// alone.
				Matrix4.Multiply(ref CurrentCamera.ViewProjection, ref Transform.World, out world.Value);

				BoundingSphere.Center = Matrix4.TransformPoint(Transform.World, Vector3.Zero);
				BoundingSphere.CurrentRadius = Math.Max(Math.Max(Transform.Scale.X, Transform.Scale.Y), Transform.Scale.Z) * BoundingSphere.Radius;
				if( useBB ) BoundingBox.Transform( ref Transform.World );
			}

			Context.Enable(EnableMode.Blend);
			// Result = src × dst + dst, so the framebuffer brightens by (1 + src): dst 0.5 with
			// src 0.5 gives 0.75.
			Context.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.DstColor, BlendFuncFactor.One);
			
			DepthFunc depthFunction = Context.GetDepthFunc();
			// With depth writes off, the volume does not hide geometry drawn after it, while it is
			// still depth-tested.
			depthFunction.WriteMask = false;
			Context.SetDepthFunc( depthFunction );
	
			base.Render(CurrentCamera, Context);
			
			// Depth writes are set back to on, whatever they were before this call.
			depthFunction.WriteMask = true;
			Context.SetDepthFunc( depthFunction );

			Context.Disable(EnableMode.Blend);
		}
	}
}
