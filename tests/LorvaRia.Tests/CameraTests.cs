/*
 * Uses a fresh camera from Device.Camera, which the Translate and Zoom results place at (0,0,40)
 * facing the origin. The tests trace its moves, the round trip between world and screen
 * coordinates on a 960 × 544 screen, the picking ray and the frustum's sphere test.
 */
using System;
using LorvaRia;
using Sce.PlayStation.Core;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>The camera's moves, its picking ray, screen mapping and frustum.</summary>
	public class CameraTests
	{
		[Fact]
		public void CameraMovesAndMapsBetweenWorldAndScreen()
		{
			var camera = Device.Camera();
			// EndFrame comes first so that CameraUpdated being true afterwards is down to
			// Translate.
			camera.EndFrame();
			var d = new Vector3(1, 2, 3);
			camera.Translate(ref d);
			Assert.True(camera.CameraUpdated);
			Device.Near(new Vector3(1, 2, 43), camera.Position);
			Device.Near(new Vector3(1, 2, 3), camera.Target);

			// The target is in the middle of the screen, at the camera's distance.
			var screen = camera.WorldToScreen(ref camera.Target);
			// The screen centre (480, 272), with depth 40, the distance from (1,2,43) to the
			// target.
			Device.Near(new Vector3(480, 272, 40), screen);
			var point = new Vector3(600, 100, 30);
			var world = camera.ScreenToWorld(ref point);
			var back = camera.WorldToScreen(ref world);
			Assert.Equal(600, back.X, 1);
			Assert.Equal(100, back.Y, 1);
			Assert.Equal(30, back.Z, 3);
			var p = new Vector3(3, 2, -1);
			screen = camera.WorldToScreen(ref p);
			Device.Near(p, camera.ScreenToWorld(ref screen));

			Ray ray;
			camera.ComputePickingRay(480, 272, out ray);
			Device.Near(new Vector3(0, 0, -1), ray.Normal);
			// From the screen centre the ray points straight ahead and starts one unit in front of
			// the camera's z of 43.
			Device.Near(new Vector3(1, 2, 42), ray.Point);
		}

		[Fact]
		public void ZoomStopsTwoUnitsFromTheTarget()
		{
			var camera = Device.Camera();
			// Zoom moves by that fraction of the distance: 0.5 takes 40 to 20; 0.95 would leave 1
			// and stops at 2; −1 doubles 2 to 4.
			camera.Zoom(0.5f);
			Device.Near(new Vector3(0, 0, 20), camera.Position);
			camera.Zoom(0.95f);
			Device.Near(new Vector3(0, 0, 2), camera.Position);
			camera.Zoom(-1f);
			Device.Near(new Vector3(0, 0, 4), camera.Position);
		}

		[Fact]
		public void StrafeKeepsTheTargetWithinLimits()
		{
			var camera = Device.Camera();
			var delta = new Vector2(0.25f, 0);
			// Moves scale with the 40-unit distance: 0.25 × 40 = 10.
			camera.Strafe(ref delta);
			// Looking down -Z, an X move goes sideways and a Y move along the view.
			Device.Near(new Vector3(10, 0, 0), camera.Target);
			Device.Near(new Vector3(0, 0, 40), camera.Position - camera.Target);
			delta = new Vector2(0, 0.25f);
			camera.Strafe(ref delta);
			Device.Near(new Vector3(10, 0, -10), camera.Target);
			Device.Near(new Vector3(0, 0, 40), camera.Position - camera.Target);

			camera = Device.Camera();
			// The limits clamp the target's X and Z to [−1, 1], and the camera keeps its offset
			// from it.
			camera.Limits = new StrafeLimits() { XMin = -1, XMax = 1, ZMin = -1, ZMax = 1 };
			delta = new Vector2(1, 1);
			camera.Strafe(ref delta);
			Assert.InRange(camera.Target.X, -1, 1);
			Assert.InRange(camera.Target.Z, -1, 1);
			Device.Near(new Vector3(0, 0, 40), camera.Position - camera.Target);
		}

		[Fact]
		public void FrustumKeepsSpheresInViewOrTouchingIt()
		{
			var camera = Device.Camera();
			var inView = new Sphere() { Center = Vector3.Zero, CurrentRadius = 1 };
			// The camera at z 40 looks down −Z, so z 50 is behind it; at x 100 a radius of 95
			// reaches into the view where a radius of 1 does not.
			var behind = new Sphere() { Center = new Vector3(0, 0, 50), CurrentRadius = 1 };
			var aside = new Sphere() { Center = new Vector3(100, 0, 0), CurrentRadius = 1 };
			var touching = new Sphere() { Center = new Vector3(100, 0, 0), CurrentRadius = 95 };
			Assert.True(camera.CameraFrustum.Intersects(ref inView));
			Assert.False(camera.CameraFrustum.Intersects(ref behind));
			Assert.False(camera.CameraFrustum.Intersects(ref aside));
			Assert.True(camera.CameraFrustum.Intersects(ref touching));
		}
	}
}
