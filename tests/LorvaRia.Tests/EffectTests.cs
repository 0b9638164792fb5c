/*
 * Renders one sprite through the post effects and reads back from Device.Draws the render targets
 * that draws went to; each read also empties that record, so every check sees only what came after
 * the previous one. Bloom draws the scene off screen, runs a bright pass, blurs there and back
 * between two small targets and combines onto the screen, then restores the depth test and frame
 * buffer it found. The pixelizer, the overlay's timed fades and the particle systems are traced
 * frame by frame with set time steps.
 */
using System;
using LorvaRia;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>Post effects, the overlay and particles.</summary>
	public class EffectTests
	{
		const string Touch = "/Application/Content/Textures/touch.png";
		/// <summary>
		/// xUnit builds a new test object for each test, so each test has its own context and
		/// camera.
		/// </summary>
		GraphicsContext context = Device.Context();
		Camera camera = Device.Camera();

		void DrawScene()
		{
			var batch = new SpriteBatch(1, 960, 544);
			batch.BeginDraw(context);
			batch.DrawSprite(new Sprite(Touch), context);
			batch.EndDraw(context);
		}

		/// <summary>Scene, bright pass, two blur passes between the two small targets, combine on screen.</summary>
		void AssertBloomPasses()
		{
			var d = Device.Draws(context);
			Assert.Equal(5, d.Count);
			Assert.Same(context.Screen, d[4]);
			Assert.Same(d[1], d[3]);
			Assert.NotSame(d[1], d[2]);
			Assert.NotSame(d[0], d[1]);
			Assert.NotSame(d[0], d[2]);
			Assert.NotSame(context.Screen, d[0]);
		}

		[Fact]
		public void BloomRunsItsPassesWithEachPreset()
		{
			foreach (BloomEffect.BloomPresets preset in Enum.GetValues(typeof(BloomEffect.BloomPresets)))
			{
				// Entries 2 to 5 of the preset's row are the four intensity and saturation values
				// uploaded.
				var settings = BloomEffect.PresetSettings[(int)preset];
				var bloom = new BloomEffect(context.GetFrameBuffer(), 960, 544, 4, preset);
				context.SetDepthFunc(DepthFuncMode.LessEqual, true);
				bloom.Begin(context);
				DrawScene();
				bloom.End(context);
				AssertBloomPasses();
				Assert.Equal(settings[2], Device.Uploaded(context, "bloomIntensity"));
				Assert.Equal(settings[3], Device.Uploaded(context, "baseIntensity"));
				Assert.Equal(settings[4], Device.Uploaded(context, "bloomSaturation"));
				Assert.Equal(settings[5], Device.Uploaded(context, "baseSaturation"));
				Assert.Equal(DepthFuncMode.LessEqual, context.GetDepthFunc().Mode);
				Assert.Same(context.Screen, context.GetFrameBuffer());
			}
		}

		[Fact]
		public void BloomBlursWithWeightsThatSumToOne()
		{
			var bloom = new BloomEffect(context.GetFrameBuffer(), 960, 544, 4, BloomEffect.BloomPresets.Default);
			// Accumulative mode must still run the same five passes.
			bloom.Accumulative = true;
			bloom.Begin(context);
			DrawScene();
			bloom.End(context);
			AssertBloomPasses();

			var gauss = MeshFactory.GetQuad<GaussianQuadMesh>();
			gauss.Texture.Value = TextureFactory.GetTexture(Touch);
			// The vertical Gaussian pass uploads the weights and offsets read back below.
			gauss.RenderVertical(null, context);
			var weights = (float[])Device.Uploaded(context, "weights");
			var offsets = (Vector2[])Device.Uploaded(context, "offsets");
			float sum = 0;
			foreach (var w in weights) sum += w;
			Assert.Equal(1f, sum, 4);
			// The first side tap is 1.5 / 136 up (136 = 544 / 4), the second mirrors it, and
			// neither moves in X.
			Assert.Equal(1.5f / 136, offsets[1].Y, 5);
			Assert.Equal(-offsets[1].Y, offsets[2].Y);
			Assert.Equal(0f, offsets[1].X);
		}

		[Fact]
		public void BloomStillRendersAfterTheMeshCacheIsCleared()
		{
			var bloom = new BloomEffect(context.GetFrameBuffer(), 960, 544, 4, BloomEffect.BloomPresets.Subtle);
			// Clearing the mesh cache after the bloom is built must not break its later passes.
			MeshFactory.Clear();
			bloom.Begin(context);
			DrawScene();
			bloom.End(context);
			AssertBloomPasses();
		}

		[Fact]
		public void PixelizerStretchesASmallTargetOverTheScreen()
		{
			var pixels = new PixelizerEffect(960, 544, 4, context.GetFrameBuffer());
			context.SetDepthFunc(DepthFuncMode.LessEqual, true);
			pixels.Begin(context);
			DrawScene();
			// While paused, drawing goes to the screen until Continue switches back to the small
			// target.
			pixels.Pause(context);
			Assert.Same(context.Screen, context.GetFrameBuffer());
			pixels.Continue(context);
			pixels.End(context);
			// Two draws: the scene into the small target, then that target stretched over the
			// screen.
			var d = Device.Draws(context);
			Assert.Equal(2, d.Count);
			Assert.NotSame(context.Screen, d[0]);
			Assert.Same(context.Screen, d[1]);
			Assert.Equal(DepthFuncMode.LessEqual, context.GetDepthFunc().Mode);

			// A standalone target switches the frame buffer on Enable and back to the screen on
			// Disable.
			var target = new RenderTarget(64, 32, context.Screen);
			target.Enable(context, true);
			Assert.NotSame(context.Screen, context.GetFrameBuffer());
			target.Disable(context);
			Assert.Same(context.Screen, context.GetFrameBuffer());
			Assert.Equal(64, target.RenderTexture.texWidth);
		}

		[Fact]
		public void OverlayFadesInAndOut()
		{
			var overlay = new Overlay(Touch, context);
			var sprite = Device.Field<Sprite>(overlay, "overlay");
			Assert.Equal(960, sprite.Width);
			// Before Show the overlay draws nothing.
			overlay.Render(camera, 0.1f, context);
			Assert.Empty(Device.Draws(context));
			overlay.Show(1);
			// Show(1): alpha rises with time, 0.25 s giving 0.25; the next full second overshoots,
			// alpha stays at 1 and the status becomes Visible.
			overlay.Render(camera, 0.25f, context);
			Assert.Equal(0.25f, sprite.Color.W);
			Assert.Equal(OverlayStatus.Showing, overlay.CurrentStatus);
			overlay.Render(camera, 1, context);
			Assert.Equal(OverlayStatus.Visible, overlay.CurrentStatus);
			Assert.Equal(1f, sprite.Color.W);
			overlay.Render(camera, 0.1f, context);
			overlay.Render(camera, 0.1f, context);
			Assert.Equal(3, Device.Draws(context).Count);
			Assert.Equal(OverlayStatus.Visible, overlay.CurrentStatus);
			Assert.Equal(1f, sprite.Color.W);

			overlay.Hide(2);
			// Hide(2) from 1: 0.5 s lowers alpha by 0.25 to 0.75; two more seconds end at 0 and
			// Hidden.
			overlay.Render(camera, 0.5f, context);
			Assert.Equal(0.75f, sprite.Color.W);
			overlay.Render(camera, 2, context);
			Assert.Equal(OverlayStatus.Hidden, overlay.CurrentStatus);
			Assert.Equal(0f, sprite.Color.W);
			// Empties the record so the next check sees only the render made while hidden.
			Device.Draws(context);
			overlay.Render(camera, 0.1f, context);
			Assert.Empty(Device.Draws(context));
			// ForceRender draws even while hidden.
			overlay.ForceRender(context);
			Assert.Single(Device.Draws(context));
		}

		[Fact]
		public void ParticlesEmitMoveFadeAndFinish()
		{
			var system = new ParticleSystem(6, 2, 4, 0.2f, 0.4f, 1, 2, 1, 2, 0.5f, new Vector3(0, -1, 0), Touch);
			// Not yet enabled, the system emits nothing.
			system.Render(camera, 0.05f, context);
			Assert.Empty(system.particles);

			system.Enabled = true;
			// One enabled 0.05 s frame emits 2 to 4 particles, already off the origin, fading and
			// sized 1 to 2, in a single draw that uploads the camera position.
			system.Render(camera, 0.05f, context);
			Assert.InRange(system.particles.Count, 2, 4);
			var p = system.particles[0];
			Assert.True(p.Color.W < 1);
			Assert.NotEqual(Vector3.Zero, p.Position);
			Assert.InRange(p.Size, 1, 2);
			Assert.Single(Device.Draws(context));
			Assert.Equal(camera.Position, Device.Uploaded(context, "cameraPos"));
			// Additive blending ignores alpha, so the point shader scales the colour by it.
			Assert.Contains("c.rgb * c.a", System.IO.File.ReadAllText("/Application/Content/Shaders/PointShader.fcg"));

			// At most 40 steps of 0.05 s, two seconds, for every particle to die; depth writes are
			// on again afterwards.
			for (int i = 0; i < 40 && !system.Finished; i++)
				system.Render(camera, 0.05f, context);
			Assert.True(system.Finished);
			Assert.Empty(system.particles);
			Assert.True(context.GetDepthFunc().WriteMask);
		}

		[Fact]
		public void ClearDisposesEveryParticleSystem()
		{
			var system = new ParticleSystem(-1, 1, 2, 1, 1, 1, 1, 1, 1, 0, Vector3.Zero, Touch) { Enabled = true };
			system.Render(camera, 0.05f, context);
			// Clear disposes the systems, this one included, so rendering it again throws.
			ParticleSystem.Clear();
			Assert.Throws<ObjectDisposedException>(() => system.Render(camera, 0.05f, context));
		}
	}
}
