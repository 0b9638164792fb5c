/*
 * Drives the animation types by hand with fixed time steps and checks where their targets end up.
 * An animation's Update takes a step and returns the part of it that was not used. A story board
 * hands that leftover to its next frame, and a composite takes it as the sign that a member has
 * ended. The easing cases pin each interpolator to one sample value.
 */
using System;
using LorvaRia;
using Sce.PlayStation.Core;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>Story boards, composites, custom animations, the typed animations and easing.</summary>
	public class AnimationTests
	{
		[Fact]
		public void StoryBoardRunsFramesInTurnCarryingLeftoverTime()
		{
			var t = new TransformationController();
			var from = Vector3.Zero;
			var to = new Vector3(10, 0, 0);
			var small = Vector3.One;
			var big = new Vector3(3, 3, 3);
			var board = new StoryBoard();
			board.AddFrame(new DisplacementAnimation<LinearInterpolator>(ref from, ref to, t, 1));
			board.AddFrame(new ScaleAnimation<LinearInterpolator>(ref small, ref big, t, 1));
			// Two one-second frames give two seconds in all; while the board is not active, Update
			// uses nothing and returns the whole 0.5.
			Assert.Equal(2f, board.TimeLeft);
			Assert.Equal(0.5f, board.Update(0.5f));

			board.Active = true;
			Assert.Equal(0f, board.Update(0.5f));
			Device.Near(new Vector3(5, 0, 0), t.Position);
			// 0.5 s finishes the move and the other 0.5 s carries into the scale frame, halfway
			// from 1 to 3, so the scale is 2.
			board.Update(1f);
			Device.Near(to, t.Position);
			Device.Near(new Vector3(2, 2, 2), t.Scale);
			Assert.Equal(0.5f, board.TimeLeft);
			// Only 0.5 s remains, so 0.25 of the 0.75 comes back unused.
			Assert.Equal(0.25f, board.Update(0.75f), 4);
			Device.Near(big, t.Scale);
		}

		[Fact]
		public void CompositeRunsTogetherUntilTheLongestEnds()
		{
			var t = new TransformationController();
			var from = Vector3.Zero;
			var to = new Vector3(0, 0, 1);
			int calls = 0;
			var all = new CompositeAnimation();
			// With no members the composite returns the whole step.
			Assert.Equal(0.3f, all.Update(0.3f));
			all.Add(new RotationAnimation<LinearInterpolator>(ref from, ref to, t, 1));
			// The function uses the whole step (returns 0) on its first two calls and returns it
			// all from the third, which ends it.
			all.Add(new CustomAnimation(time => ++calls < 3 ? 0 : time));
			Assert.Equal(1f, all.TimeLeft);

			Assert.Equal(0f, all.Update(0.5f));
			Device.Near(new Vector3(0, 0, 0.5f), t.Rotation);
			all.Update(0.25f);
			all.Update(0.1f);
			Assert.Equal(3, calls);
			// After 0.5 + 0.25 + 0.1 the rotation has 0.15 s left, so 0.1 of this 0.25 comes back;
			// calls stays 3, so the ended custom animation is not called again.
			Assert.Equal(0.1f, all.Update(0.25f), 4);
			Device.Near(to, t.Rotation);
			Assert.Equal(3, calls);
		}

		[Fact]
		public void CameraAndIlluminationAnimationsMoveTheirTargets()
		{
			var camera = Device.Camera();
			var c0 = camera.Position;
			var t0 = camera.Target;
			var c1 = new Vector3(0, 0, 20);
			var t1 = new Vector3(0, 4, 0);
			var move = new CameraAnimation<LinearInterpolator>(ref c0, ref t0, ref c1, ref t1, 2, camera);
			move.Update(1);
			// The camera starts at (0,0,40); halfway through two seconds it is at (0,0,30) and the
			// target is at (0,2,0).
			Device.Near(new Vector3(0, 0, 30), camera.Position);
			Device.Near(new Vector3(0, 2, 0), camera.Target);
			// One second remains, so one of the two comes back.
			Assert.Equal(1f, move.Update(2));
			Device.Near(c1, camera.Position);

			var light = MeshFactory.GetQuad<CelMesh>().Illumination;
			var p0 = Vector3.Zero;
			var p1 = new Vector3(0, 10, 0);
			var white = Vector3.One;
			var black = Vector3.Zero;
			var glow = new IlluminationAnimation<LinearInterpolator>(ref p0, ref p1, ref white, ref black, ref black, ref white, light, 1);
			// A quarter of the way: the position is 2.5 up, the light colour a quarter from white
			// to black and the ambient a quarter from black to white.
			glow.Update(0.25f);
			Device.Near(new Vector3(0, 2.5f, 0), light.LightPosition.Value);
			Device.Near(new Vector3(0.75f, 0.75f, 0.75f), light.LightColor.Value);
			Device.Near(new Vector3(0.25f, 0.25f, 0.25f), light.AmbientColor.Value);
			glow.Update(1);
			Device.Near(p1, light.LightPosition.Value);
			Device.Near(white, light.AmbientColor.Value);
		}

		[Fact]
		public void InterpolatorsEaseAsNamed()
		{
			// At t = 0.5 the four power curves give the values that t², 1−(1−t)³, 1−(1−t)² and t³
			// take there: 0.25, 0.875, 0.75 and 0.125.
			Assert.Equal(0.25f, new PowerOfTwoInterpolator().Interpolate(0, 1, 0.5f), 4);
			Assert.Equal(0.875f, new PowerOfThreeInterpolator().Interpolate(0, 1, 0.5f), 4);
			Assert.Equal(0.75f, new InversePowerOfTwoInterpolator().Interpolate(0, 1, 0.5f), 4);
			Assert.Equal(0.125f, new InversePowerOfThreeInterpolator().Interpolate(0, 1, 0.5f), 4);
			// 3t² − 2t³ at 0.25 is 0.1875 − 0.03125 = 0.15625.
			Assert.Equal(0.15625f, new SmoothStepInterpolator().Interpolate(0, 1, 0.25f), 4);
			Assert.Equal(0.5f, new CosineInterpolator().Interpolate(0, 1, 0.5f), 4);
			Assert.Equal(0.3f, new LinearInterpolator().Interpolate(0, 1, 0.3f), 4);
			// Between other ends the eased factor blends them.
			Assert.Equal(12.5f, new PowerOfTwoInterpolator().Interpolate(10, 20, 0.5f), 4);
			// 10 + (20 − 10) × 0.3 = 13; the eased factor 0.25 gives the 12.5 above in the same
			// way.
			Assert.Equal(13f, new LinearInterpolator().Interpolate(10, 20, 0.3f), 4);
		}
	}
}
