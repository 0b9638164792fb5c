/*
 * Builds TransformationController instances, sets position, angles, quaternions or a parent, calls
 * UpdateWorld, and checks where World maps a point; UpdateWorld's return value is asserted as a
 * change flag.
 */
using System;
using LorvaRia;
using Sce.PlayStation.Core;
using Xunit;

namespace LorvaRia.Tests
{
	/// <summary>World from position, rotation and scale; quaternions; a parent.</summary>
	public class TransformTests
	{
		[Fact]
		public void WorldScalesThenRotatesThenTranslates()
		{
			var t = new TransformationController();
			t.SetScale(2);
			t.Yaw = (float)Math.PI / 2;
			t.Z = 5;
			// Traced: scale 2 gives (2,0,0), a quarter yaw turns it to (0,0,-2), and Z adds 5,
			// giving (0,0,3); the second call reports false with nothing changed.
			Assert.True(t.UpdateWorld());
			Device.Near(new Vector3(0, 0, 3), t.World.TransformPoint(Vector3.UnitX));
			Assert.False(t.UpdateWorld());

			// Roll turns about Z.
			var rolled = new TransformationController();
			rolled.Roll = (float)Math.PI / 2;
			rolled.UpdateWorld();
			Device.Near(Vector3.UnitY, rolled.World.TransformPoint(Vector3.UnitX));
		}

		[Fact]
		public void QuaternionRotationReplacesTheEulerAngles()
		{
			var t = new TransformationController();
			var q = Quaternion.RotationAxis(Vector3.UnitZ, (float)Math.PI / 2);
			t.SetQuaternion(ref q);
			// The expected point shows this pitch has no effect while the quaternion is set.
			t.Pitch = 1;
			t.UpdateWorld();
			Device.Near(new Vector3(0, 1, 0), t.World.TransformPoint(Vector3.UnitX));

			var axis = Vector3.UnitZ;
			t.RotateInAxis(ref axis, (float)Math.PI / 2);
			t.UpdateWorld();
			Device.Near(new Vector3(-1, 0, 0), t.World.TransformPoint(Vector3.UnitX));

			// The test expects an all-zero quaternion to leave UnitX unchanged.
			var zero = new Quaternion(0, 0, 0, 0);
			t.SetQuaternion(ref zero);
			t.UpdateWorld();
			Device.Near(Vector3.UnitX, t.World.TransformPoint(Vector3.UnitX));
		}

		[Fact]
		public void ChildFollowsItsParent()
		{
			var parent = new TransformationController();
			var child = new TransformationController() { ParentController = parent };
			var move = new Vector3(0, 0, 1);
			child.Place(ref move);
			parent.UpdateWorld();
			child.UpdateWorld();

			var up = new Vector3(0, 10, 0);
			parent.Translate(ref up);
			parent.UpdateWorld();
			// This returns true even though only the parent moved.
			Assert.True(child.UpdateWorld());
			Device.Near(new Vector3(0, 10, 1), child.World.TransformPoint(Vector3.Zero));
		}
	}
}
