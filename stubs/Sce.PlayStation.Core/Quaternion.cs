// Stands in for the device SDK (Sce.PlayStation.Core): rotations as the game's callers use them.
using System;

namespace Sce.PlayStation.Core
{
	public struct Quaternion
	{
		public float X, Y, Z, W;

		public static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);

		public Quaternion(float X, float Y, float Z, float W)
		{
			this.X = X;
			this.Y = Y;
			this.Z = Z;
			this.W = W;
		}

		/// <summary>The axis is normalised here.</summary>
		public static Quaternion RotationAxis(Vector3 Axis, float Angle)
		{
			Vector3 a = Axis.Normalize() * (float)Math.Sin(Angle / 2f);
			return new Quaternion(a.X, a.Y, a.Z, (float)Math.Cos(Angle / 2f));
		}

		/// <summary>Composes like matrices: B is applied first.</summary>
		public static Quaternion operator *(Quaternion A, Quaternion B)
		{
			return new Quaternion(A.W * B.X + A.X * B.W + A.Y * B.Z - A.Z * B.Y,
			                      A.W * B.Y - A.X * B.Z + A.Y * B.W + A.Z * B.X,
			                      A.W * B.Z + A.X * B.Y - A.Y * B.X + A.Z * B.W,
			                      A.W * B.W - A.X * B.X - A.Y * B.Y - A.Z * B.Z);
		}

		/// <summary>Scales this quaternion to unit length in place.</summary>
		public void Normalize()
		{
			float l = (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
			X /= l; Y /= l; Z /= l; W /= l;
		}

		public Matrix4 ToMatrix4()
		{
			Matrix4 m = Matrix4.Identity;
			m.M11 = 1 - 2 * (Y * Y + Z * Z);
			m.M21 = 2 * (X * Y - Z * W);
			m.M31 = 2 * (X * Z + Y * W);
			m.M12 = 2 * (X * Y + Z * W);
			m.M22 = 1 - 2 * (X * X + Z * Z);
			m.M32 = 2 * (Y * Z - X * W);
			m.M13 = 2 * (X * Z - Y * W);
			m.M23 = 2 * (Y * Z + X * W);
			m.M33 = 1 - 2 * (X * X + Y * Y);
			return m;
		}

		public void Transform(ref Vector3 V, out Vector3 Result)
		{
			Result = ToMatrix4().TransformPoint(V);
		}
	}
}
