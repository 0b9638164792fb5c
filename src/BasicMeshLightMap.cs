/*
 * Draws a BasicMesh blended with a light map, either a texture rendered at run time or a static
 * texture file. Each Set call records which kind is in use. That choice decides whether the
 * `world` uniform follows the mesh transform or stays at identity. Render keeps `world` in line
 * with that choice whenever the transform or camera changes. It then draws the mesh itself: it
 * enables the shader, binds the vertex buffer, uploads every uniform and draws the triangles.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class BasicMeshLightMap : BasicMesh
	{
		public ShaderParameter<Texture>		LightMapTexture;
		public ShaderParameter<Vector2> 	LightMapPosition;
		public ShaderParameter<Vector2> 	LightMapSize;
		
		public ShaderParameter<float> 		LightMapStrength;
		
		private ShaderParameter<Matrix4> 	world;
		
		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/BasicShaderLM.cgx", "/Application/Content/Shaders/BasicShaderLM.cgx"));
		}
		
		public override void InitParameters()
		{
			// The light-map handles are bound and given defaults before the base class binds its
			// own; strength starts at 1.
			world			= parameters	["world"].Cast<Matrix4>();
			LightMapTexture	= parameters	["lightMap"].Cast<Texture>();
			LightMapSize	= parameters	["mapSize"].Cast<Vector2>();
			LightMapPosition	= parameters	["mapCoordinates"].Cast<Vector2>();
			LightMapStrength	= parameters	["lightMapStrength"].Cast<float>();
			
			world.Value	= Matrix4.Identity;
			LightMapStrength.Value	= 1;
			
			base.InitParameters();
		}
		
		public void SetDynamicLightMap( DynamicLightMap LightMap)
		{
			// The render target's texture is shared, not copied, so what is later drawn into that
			// target shows up on this mesh.
			LightMapTexture.Value 	= LightMap.LightMapTarget.RenderTexture;
			LightMapPosition.Value 	= LightMap.Position;
			LightMapSize.Value		= LightMap.MapSize;
			// A snapshot of the current transform; Render overwrites it each time the transform or
			// camera changes.
			world.Value				= Transform.World;
			
			dynamicLightMap			= true;
		}
		
		public void SetStaticLightMap( string LightMap, ref Vector2 Position, ref Vector2 Size)
		{
			LightMapTexture.Value = TextureFactory.GetTexture(LightMap, false, true, false);
			LightMapPosition.Value = Position;
			LightMapSize.Value		= Size;
			// With a static map the world matrix is pinned to identity, and Render keeps it there
			// while the flag stays false.
			world.Value				= Matrix4.Identity;
			
			dynamicLightMap			= false;
		}
		
		//-----------------------------------------------
		
		private bool dynamicLightMap	= false;
		
		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			// Update transform
			if( Transform.UpdateWorld() || CurrentCamera.CameraUpdated )
			{
				Matrix4.Multiply(ref CurrentCamera.ViewProjection, ref Transform.World, out worldViewProjection.Value);
				worldInverse.Value = Transform.World.Inverse();
				
				// Re-applies the mode on every change, so the last Set call wins even after the
				// mesh moves.
				if( dynamicLightMap )
					world.Value	= Transform.World;
				else
					world.Value = Matrix4.Identity;
				
				BoundingSphere.Center = Matrix4.TransformPoint(Transform.World, Vector3.Zero);
				// The largest scale axis is used, so the sphere still encloses a non-uniformly
				// scaled mesh.
				BoundingSphere.CurrentRadius = Math.Max(Math.Max(Transform.Scale.X, Transform.Scale.Y), Transform.Scale.Z) * BoundingSphere.Radius;
				if( useBB ) BoundingBox.Transform( ref Transform.World );
			}
			
			// Render
			renderShader.Enable(Context);
			Context.SetVertexBuffer(0, buffers.vertexBuffer);
			parameters.SetParameters(Context);
			// Every three consecutive vertices form one triangle, starting from vertex 0.
			Context.DrawArrays(DrawMode.Triangles, 0, buffers.vertexCount);
			
		}
	}
}
