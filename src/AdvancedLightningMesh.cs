/*
 * Draws a textured mesh lit by one point light with ambient and specular terms. InitParameters
 * binds the light, matrix, texture and material handles to the shader's uniforms by name and sets
 * their starting values. Render recomputes the camera vector, the matrices and the bounds only
 * when the transform or the camera has changed, then hands the draw to the base mesh.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia
{
	public class AdvancedLightningMesh : Mesh
	{
		/// <summary>
		/// Created with the object, but its three fields are uniform handles that InitParameters
		/// assigns; light values set before that call have nowhere to go.
		/// </summary>
		public LightController Illumination		= new LightController();
		
		public ShaderParameter<Texture> Texture;
		public ShaderParameter<float>	Specularity;
		public ShaderParameter<float>	Shininess;
		protected ShaderParameter<Matrix4> worldViewProjection;
		protected ShaderParameter<Matrix4> world;
		protected ShaderParameter<Vector3> cameraVector;
		
		public override void InitShaders()
		{
			SetShader(ShaderFactory.GetShader("/Application/Content/Shaders/AdvancedLightningShader.cgx", "/Application/Content/Shaders/AdvancedLightningShader.cgx"));
		}
		
		public override void InitParameters()
		{
			// A name the shader does not declare throws from the dictionary lookup, and a uniform
			// of another type throws from Cast.
			Illumination.LightPosition = parameters	["lightPosition"].Cast<Vector3>();
			Illumination.LightColor = parameters	["lightColor"].Cast<Vector3>();
			Illumination.AmbientColor = parameters	["ambientColor"].Cast<Vector3>();
			worldViewProjection = parameters	["worldViewProjection"].Cast<Matrix4>();
			world = parameters	["world"].Cast<Matrix4>();
			Texture = parameters	["colortexture"].Cast<Texture>();
			cameraVector = parameters	["cameraVector"].Cast<Vector3>();
			Specularity = parameters	["specularity"].Cast<float>();
			Shininess = parameters	["shininess"].Cast<float>();
			
			// Defaults: white light 20 units above the origin, ambient at 30%, specularity 0.5,
			// shininess 10.
			Illumination.LightPosition.Value	= new Vector3(0,20,0);
			Illumination.LightColor.Value		= Vector3.One;
			Illumination.AmbientColor.Value	= new Vector3(0.3f,0.3f,0.3f);
			Specularity.Value = 0.5f;
			Shininess.Value = 10;
		}
				
		public override void Render(Camera CurrentCamera, GraphicsContext Context)
		{
			// Update transform
			if( Transform.UpdateWorld() || CurrentCamera.CameraUpdated )
			{
				
				// Points from the target back toward the camera and is left unnormalized, so its
				// length is the camera distance.
				cameraVector.Value = CurrentCamera.Position - CurrentCamera.Target;
				// The product is ViewProjection × World; swapping the operands would apply the
				// camera before the model transform.
				Matrix4.Multiply(ref CurrentCamera.ViewProjection, ref Transform.World, out worldViewProjection.Value);
				
				world.Value = Transform.World;
				
				BoundingSphere.Center = Matrix4.TransformPoint(world.Value, Vector3.Zero);
				// Largest scale axis times the base radius; scale (2,1,3) with radius 5 gives 15.
				BoundingSphere.CurrentRadius = Math.Max(Math.Max(Transform.Scale.X, Transform.Scale.Y), Transform.Scale.Z) * BoundingSphere.Radius;
				if( useBB ) BoundingBox.Transform( ref Transform.World );
			}
			
			base.Render(CurrentCamera, Context);
		}
	}
}
