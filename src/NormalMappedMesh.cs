/*
 * Draws a mesh with a colour texture and a normal map, lit by one light. InitParameters creates
 * the light controller and points its fields at the shader's light uniforms. It also binds the
 * matrix and texture handles and sets the light defaults. Render recomputes the
 * world-view-projection, the inverse world matrix and the bounds when the transform or camera
 * changes, then hands the draw to the base mesh.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class NormalMappedMesh : Mesh
	{
		/// <summary>
		/// Null until InitParameters runs.
		/// </summary>
		public LightController Illumination;
		
		public ShaderParameter<Texture> Texture;
		public ShaderParameter<Texture> NormalMap;
		protected ShaderParameter<Matrix4> worldViewProjection;
		protected ShaderParameter<Matrix4> worldInverse;
		
		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/NormalMappingShader.cgx", "/Application/Content/Shaders/NormalMappingShader.cgx"));
		}
		
		public override void InitParameters()
		{
			Illumination			= new LightController();
			
			Illumination.LightPosition		= parameters	["lightPosition"].Cast<Vector3>();
			Illumination.LightColor 		= parameters	["lightColor"].Cast<Vector3>();
			Illumination.AmbientColor 		= parameters	["ambientColor"].Cast<Vector3>();
			
			worldViewProjection 			= parameters	["worldViewProjection"].Cast<Matrix4>();
			worldInverse 					= parameters	["worldInverse"].Cast<Matrix4>();
			Texture 						= parameters	["colortexture"].Cast<Texture>();
			NormalMap 						= parameters	["normalMap"].Cast<Texture>();
			
			Illumination.LightPosition.Value	= new Vector3(0,20,0);
			Illumination.LightColor.Value		= Vector3.One;
			// Ambient defaults to 70%.
			Illumination.AmbientColor.Value		= new Vector3(0.7f,0.7f,0.7f);
		}
		
		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			// Update transform
			if( Transform.UpdateWorld() || CurrentCamera.CameraUpdated )
			{
				Matrix4.Multiply(ref CurrentCamera.ViewProjection, ref Transform.World, out worldViewProjection.Value);
				// Recomputed with the other matrices, so it always matches the World used for the
				// projection.
				worldInverse.Value = Transform.World.Inverse();
				BoundingSphere.Center = Matrix4.TransformPoint(Transform.World, Vector3.Zero);
				BoundingSphere.CurrentRadius = Math.Max(Math.Max(Transform.Scale.X, Transform.Scale.Y), Transform.Scale.Z) * BoundingSphere.Radius;
				if( useBB ) BoundingBox.Transform( ref Transform.World );
			}
			
			// Render
			base.Render(CurrentCamera, Context);
		}
	}
}
