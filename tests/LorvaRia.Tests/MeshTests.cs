/*
 * Renders each MeshFactory quad type with a fresh GraphicsContext and a camera at (0, 0, 40)
 * looking at the origin. Each test then checks the draw count from Device.Draws and the uniforms
 * that Device.Uploaded reads back from the bound program. RenderPlaced is the shared path: it
 * places and stretches a mesh, renders it once, and compares its matrix and bounding sphere. Other
 * tests cover the factory's per-type cache, static and dynamic light maps, the projected shadow's
 * matrix, and picking and dragging through the two motion controllers.
 */
using System;
using LorvaRia;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>Lit meshes, light maps, planar shadows and picking, on MeshFactory's quads.</summary>
	public class MeshTests
	{
		const string Touch = "/Application/Content/Textures/touch.png";
		GraphicsContext context = Device.Context();
		Camera camera = Device.Camera();
		Texture texture = TextureFactory.GetTexture(Touch);

		public MeshTests()
		{
			// Fresh quads, not the ones other tests have lit or moved.
			MeshFactory.Clear();
		}

		/// <summary>Places the mesh, renders it once and checks its matrix and bounds.</summary>
		void RenderPlaced(Mesh Mesh, bool WorldViewProjection = true)
		{
			var at = new Vector3(1, 2, 3);
			Mesh.Transform.Place(ref at);
			// Stretched along Y, the sphere takes the largest scale so it still encloses the mesh.
			Mesh.Transform.ScaleY = 2;
			Mesh.Render(camera, context);
			Assert.Single(Device.Draws(context));
			if (WorldViewProjection)
				Device.Near(camera.ViewProjection * Mesh.Transform.World, (Matrix4)Device.Uploaded(context, "worldViewProjection"));
			// The quad's corners reach (±1, ±1), which gives a radius of √2. Times the largest
			// scale, 2, that is 2√2 ≈ 2.83.
			Assert.Equal(2 * (float)Math.Sqrt(2), Mesh.BoundingSphere.CurrentRadius, 4);
			Device.Near(at, Mesh.BoundingSphere.Center);
		}

		[Fact]
		public void LitMeshesRenderWithTheirMatricesBoundsAndLights()
		{
			var cel = MeshFactory.GetQuad<CelMesh>();
			cel.Texture.Value = texture;
			RenderPlaced(cel);
			Device.Near(new Vector3(0, 20, 0), (Vector3)Device.Uploaded(context, "lightPosition"));
			Device.Near(cel.Transform.World.Inverse(), (Matrix4)Device.Uploaded(context, "worldInverse"));

			var advanced = MeshFactory.GetQuad<AdvancedLightningMesh>();
			advanced.Texture.Value = texture;
			RenderPlaced(advanced);
			Device.Near(new Vector3(0, 0, 40), (Vector3)Device.Uploaded(context, "cameraVector"));
			Assert.Equal(10f, Device.Uploaded(context, "shininess"));

			var normal = MeshFactory.GetQuad<NormalMappedMesh>();
			normal.Texture.Value = texture;
			normal.NormalMap.Value = texture;
			RenderPlaced(normal);
			Device.Near(new Vector3(0.7f, 0.7f, 0.7f), (Vector3)Device.Uploaded(context, "ambientColor"));

			var basic = MeshFactory.GetQuad<BasicMesh>();
			basic.Texture.Value = texture;
			RenderPlaced(basic);

			var halo = MeshFactory.GetQuad<HaloMesh>();
			RenderPlaced(halo);
			// The camera at (0, 0, 40) minus the mesh at (1, 2, 3) gives (-1, -2, 37) before
			// normalising.
			Device.Near(new Vector3(-1, -2, 37).Normalize(), (Vector3)Device.Uploaded(context, "cameraNormal"));

			var volume = MeshFactory.GetQuad<VolumetricLightMesh>();
			// This mesh uploads its combined matrix under world, so the worldViewProjection check
			// is skipped. Depth writes stay on after it draws.
			RenderPlaced(volume, false);
			Device.Near(camera.ViewProjection * volume.Transform.World, (Matrix4)Device.Uploaded(context, "world"));
			Assert.True(context.GetDepthFunc().WriteMask);
		}

		[Fact]
		public void FactorySharesOneQuadPerTypeUntilCleared()
		{
			var cel = MeshFactory.GetQuad<CelMesh>();
			Assert.Same(cel, MeshFactory.GetQuad<CelMesh>());
			Assert.Equal((float)Math.Sqrt(2), cel.BoundingSphere.Radius, 4);
			Device.Near(new Vector3(1, 1, 0), cel.BoundingBox.Max);

			MeshFactory.Clear();
			// Clear only drops the cached instance, and the old quad still renders as one draw.
			Assert.NotSame(cel, MeshFactory.GetQuad<CelMesh>());
			cel.Texture.Value = texture;
			cel.Render(camera, context);
			Assert.Single(Device.Draws(context));
		}

		[Fact]
		public void StaticAndDynamicLightMapsFeedTheLightMappedMesh()
		{
			var mesh = MeshFactory.GetQuad<BasicMeshLightMap>();
			mesh.Texture.Value = texture;
			var position = new Vector2(-5, -5);
			var size = new Vector2(10, 10);
			mesh.SetStaticLightMap(Touch, ref position, ref size);
			RenderPlaced(mesh);
			Assert.Same(texture, mesh.LightMapTexture.Value);
			Assert.Equal(size, Device.Uploaded(context, "mapSize"));
			// With the static map, the world uniform holds the identity rather than the placed
			// mesh's matrix.
			Device.Near(Matrix4.Identity, (Matrix4)Device.Uploaded(context, "world"));

			var map = new DynamicLightMap(64, 64, size, position, context.GetFrameBuffer());
			var first = map.AddLight(new Vector2(-5, -5), new Vector2(2, 2), texture);
			var second = new DynamicLightMapLight() { Position = new Vector2(0, 0), LightSize = new Vector2(2, 2), LightTexture = texture, Enabled = true };
			map.AddLight(second);
			// Two renders with two enabled lights give four draws, one per light each time, and
			// the first goes to the map's own target, not the screen.
			map.Render(context);
			map.Render(context);
			var draws = Device.Draws(context);
			Assert.Equal(4, draws.Count);
			Assert.NotSame(context.Screen, draws[0]);
			// The map is centred on its position: the first light lands in the middle, the second,
			// half the map away, at the corner; each is scaled by -2 * 2 / 10 about its own centre.
			var worlds = Device.Field<System.Collections.Generic.List<Matrix4>>(map, "lightWorlds");
			Device.Near(new Vector3(-0.4f, -0.4f, 0), worlds[0].TransformPoint(new Vector3(1, 1, 0)));
			Device.Near(new Vector3(1, 1, 0), ((Matrix4)Device.Uploaded(context, "world")).TransformPoint(Vector3.Zero));
			// The vertex shader divides by mapSize and adds 0.5, turning positions into light-map
			// coordinates in the same centred frame as the light worlds.
			Assert.Contains("/ mapSize + 0.5", System.IO.File.ReadAllText("/Application/Content/Shaders/BasicShaderLM.vcg"));

			// A disabled light stays listed but adds no draw. After the first light is removed,
			// only the disabled one is left, so nothing is drawn.
			second.Enabled = false;
			map.Render(context);
			Assert.Single(Device.Draws(context));
			map.RemoveLight(first);
			map.Render(context);
			Assert.Empty(Device.Draws(context));

			mesh.SetDynamicLightMap(map);
			Assert.Same(map.LightMapTarget.RenderTexture, mesh.LightMapTexture.Value);
			camera.Zoom(0.1f);
			mesh.Render(camera, context);
			Device.Near(mesh.Transform.World, (Matrix4)Device.Uploaded(context, "world"));
		}

		[Fact]
		public void ShadowFlattensTheMeshOntoItsPlaneFromTheLight()
		{
			var shadow = MeshFactory.GetQuad<ProjectedShadow>();
			var light = new Vector3(0, 10, 0);
			var normal = Vector3.UnitY;
			var origin = Vector3.Zero;
			var ground = new Plane(ref normal, ref origin);
			shadow.Shadow.SetLightPosition(ref light);
			shadow.Shadow.SetPlane(ref ground);
			// At opacity 0 the shadow is skipped entirely, with no draw.
			shadow.ShadowOpacity.Value = 0;
			shadow.Render(camera, context);
			Assert.Empty(Device.Draws(context));

			shadow.ShadowOpacity.Value = 0.5f;
			context.SetPolygonOffset(1, 2);
			shadow.Render(camera, context);
			Assert.Single(Device.Draws(context));
			// After rendering, the polygon offset units still read 2, the value set before it.
			Assert.Equal(2f, context.GetPolygonOffset().Units);
			// Drawn only where the stencil is still clear, as it is at the frame's start.
			Assert.Equal(StencilFuncMode.Equal, context.StencilMode);

			var flat = shadow.Shadow.ShadowMatrix.Transform(new Vector4(1, 5, 0, 1));
			// From the light at height 10, the ray through (1, 5, 0) travels twice as far to reach
			// y = 0, so x doubles to 2. The matrix is projective, hence the divide by W.
			Device.Near(new Vector3(2, 0, 0), flat.Xyz / flat.W);
			Device.Near(camera.ViewProjection * shadow.Shadow.ShadowMatrix * shadow.Transform.World,
				(Matrix4)Device.Uploaded(context, "worldViewProjection"));
		}

		[Fact]
		public void ControllersPickTheNearestMeshAndDragIt()
		{
			var far = MeshFactory.GetQuad<CelMesh>();
			var near = MeshFactory.GetQuad<HaloMesh>();
			far.Texture.Value = texture;
			var p = Vector3.Zero;
			far.Transform.Place(ref p);
			p = new Vector3(0, 0, 10);
			near.Transform.Place(ref p);
			far.Render(camera, context);
			near.Render(camera, context);

			var picker = new PerspectivePickMotionController(camera);
			picker.AddObject(far);
			picker.AddObject(near);
			var centre = new Vector2(480, 272);
			var to = new Vector2(600, 200);
			// A ray through the screen centre crosses both quads, and Begin takes near, at z 10,
			// because it is closer to the camera.
			Assert.True(picker.Begin(ref centre));
			Assert.True(picker.Move(ref to));
			var screen = camera.WorldToScreen(ref near.Transform.Position);
			Assert.Equal(600, screen.X, 0);
			Assert.Equal(200, screen.Y, 0);
			// Dragging keeps the depth, 40 - 10 = 30 from the camera, while the screen position
			// follows the finger to (600, 200) and far stays put.
			Assert.Equal(30, screen.Z, 3);
			Device.Near(Vector3.Zero, far.Transform.Position);
			picker.End();
			Assert.False(picker.Move(ref to));
			var corner = new Vector2(5, 5);
			// After End no drag is active, and a touch at (5, 5) hits neither quad, so Begin
			// reports false.
			Assert.False(picker.Begin(ref corner));

			var normal = Vector3.UnitZ;
			var origin = Vector3.Zero;
			var floor = new Plane(ref normal, ref origin);
			// This controller picks against the z = 0 plane, so far slides along it: its Z stays 0
			// while its screen position follows the finger.
			var planePicker = new PerspectivePlanePickMotionController(camera, ref floor);
			planePicker.AddObject(far);
			Assert.True(planePicker.Begin(ref centre));
			Assert.True(planePicker.Move(ref to));
			Assert.Equal(0, far.Transform.Position.Z, 3);
			screen = camera.WorldToScreen(ref far.Transform.Position);
			Assert.Equal(600, screen.X, 0);
			Assert.Equal(200, screen.Y, 0);
		}
	}
}
