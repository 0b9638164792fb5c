// Stands in for the device SDK (Sce.PlayStation.Core): a 4x4 matrix written from the game's
// callers. Fields are named column first (M41, M42, M43 hold a translation); points are column
// vectors, so A * B applies B first.
using System;

namespace Sce.PlayStation.Core
{
	public struct Matrix4
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static readonly Matrix4 Identity = FromArray(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

		// Column-major copy: element (column c, row r) at c * 4 + r.
		float[] ToArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		static Matrix4 FromArray(float[] a)
		{
			Matrix4 m;
			m.M11 = a[0]; m.M12 = a[1]; m.M13 = a[2]; m.M14 = a[3];
			m.M21 = a[4]; m.M22 = a[5]; m.M23 = a[6]; m.M24 = a[7];
			m.M31 = a[8]; m.M32 = a[9]; m.M33 = a[10]; m.M34 = a[11];
			m.M41 = a[12]; m.M42 = a[13]; m.M43 = a[14]; m.M44 = a[15];
			return m;
		}

		// Builds a matrix from its rows, as it is written on paper.
		static Matrix4 FromRows(float a11, float a12, float a13, float a14,
		                        float a21, float a22, float a23, float a24,
		                        float a31, float a32, float a33, float a34,
		                        float a41, float a42, float a43, float a44)
		{
			return FromArray(new float[] { a11, a21, a31, a41, a12, a22, a32, a42, a13, a23, a33, a43, a14, a24, a34, a44 });
		}

		public static Matrix4 operator *(Matrix4 A, Matrix4 B)
		{
			float[] a = A.ToArray(), b = B.ToArray(), r = new float[16];
			for (int c = 0; c < 4; c++)
				for (int row = 0; row < 4; row++)
				{
					float s = 0;
					for (int k = 0; k < 4; k++)
						s += a[k * 4 + row] * b[c * 4 + k];
					r[c * 4 + row] = s;
				}
			return FromArray(r);
		}

		/// <summary>Result may be one of the inputs.</summary>
		public static void Multiply(ref Matrix4 A, ref Matrix4 B, out Matrix4 Result)
		{
			Result = A * B;
		}

		public Vector4 Transform(Vector4 V)
		{
			return new Vector4(M11 * V.X + M21 * V.Y + M31 * V.Z + M41 * V.W,
			                   M12 * V.X + M22 * V.Y + M32 * V.Z + M42 * V.W,
			                   M13 * V.X + M23 * V.Y + M33 * V.Z + M43 * V.W,
			                   M14 * V.X + M24 * V.Y + M34 * V.Z + M44 * V.W);
		}

		public void Transform(ref Vector4 V, out Vector4 Result)
		{
			Result = Transform(V);
		}

		/// <summary>Takes w = 1.</summary>
		public Vector3 TransformPoint(Vector3 P)
		{
			return Transform(new Vector4(P, 1)).Xyz;
		}

		public static Vector3 TransformPoint(Matrix4 M, Vector3 P) { return M.TransformPoint(P); }

		/// <summary>Takes w = 0.</summary>
		public static Vector3 TransformVector(Matrix4 M, Vector3 V)
		{
			return M.Transform(new Vector4(V, 0)).Xyz;
		}

		/// <summary>Gauss-Jordan elimination with partial pivoting; a singular matrix gives NaNs.</summary>
		public Matrix4 Inverse()
		{
			float[] a = ToArray(), inv = Identity.ToArray();
			for (int col = 0; col < 4; col++)
			{
				int pivot = col;
				for (int row = col + 1; row < 4; row++)
					if (Math.Abs(a[col * 4 + row]) > Math.Abs(a[col * 4 + pivot])) pivot = row;
				for (int c = 0; c < 4; c++)
				{
					float t = a[c * 4 + col]; a[c * 4 + col] = a[c * 4 + pivot]; a[c * 4 + pivot] = t;
					t = inv[c * 4 + col]; inv[c * 4 + col] = inv[c * 4 + pivot]; inv[c * 4 + pivot] = t;
				}
				float d = a[col * 4 + col];
				for (int c = 0; c < 4; c++) { a[c * 4 + col] /= d; inv[c * 4 + col] /= d; }
				for (int row = 0; row < 4; row++)
				{
					if (row == col) continue;
					float f = a[col * 4 + row];
					for (int c = 0; c < 4; c++)
					{
						a[c * 4 + row] -= f * a[c * 4 + col];
						inv[c * 4 + row] -= f * inv[c * 4 + col];
					}
				}
			}
			return FromArray(inv);
		}

		public static void Inverse(ref Matrix4 M, out Matrix4 Result)
		{
			Result = M.Inverse();
		}

		public static Matrix4 Translation(Vector3 T)
		{
			return FromRows(1, 0, 0, T.X, 0, 1, 0, T.Y, 0, 0, 1, T.Z, 0, 0, 0, 1);
		}

		public static void Translation(ref Vector3 T, out Matrix4 Result)
		{
			Result = Translation(T);
		}

		public static Matrix4 Scale(Vector3 S)
		{
			return FromRows(S.X, 0, 0, 0, 0, S.Y, 0, 0, 0, 0, S.Z, 0, 0, 0, 0, 1);
		}

		public static Matrix4 RotationZ(float Angle)
		{
			float c = (float)Math.Cos(Angle), s = (float)Math.Sin(Angle);
			return FromRows(c, -s, 0, 0, s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
		}

		/// <summary>Right-handed: the eye looks down its -Z.</summary>
		public static Matrix4 LookAt(Vector3 Eye, Vector3 Target, Vector3 Up)
		{
			Vector3 f = (Target - Eye).Normalize();
			Vector3 s = Vector3.Cross(f, Up).Normalize();
			Vector3 u = Vector3.Cross(s, f);
			return FromRows(s.X, s.Y, s.Z, -Vector3.Dot(s, Eye),
			                u.X, u.Y, u.Z, -Vector3.Dot(u, Eye),
			                -f.X, -f.Y, -f.Z, Vector3.Dot(f, Eye),
			                0, 0, 0, 1);
		}

		/// <summary>Maps the view volume to clip space -1..1 on each axis.</summary>
		public static Matrix4 Perspective(float FovY, float Aspect, float Near, float Far)
		{
			float f = 1f / (float)Math.Tan(FovY / 2f);
			return FromRows(f / Aspect, 0, 0, 0,
			                0, f, 0, 0,
			                0, 0, (Far + Near) / (Near - Far), 2f * Far * Near / (Near - Far),
			                0, 0, -1, 0);
		}

		public static Matrix4 Ortho(float Left, float Right, float Bottom, float Top, float Near, float Far)
		{
			return FromRows(2f / (Right - Left), 0, 0, -(Right + Left) / (Right - Left),
			                0, 2f / (Top - Bottom), 0, -(Top + Bottom) / (Top - Bottom),
			                0, 0, -2f / (Far - Near), -(Far + Near) / (Far - Near),
			                0, 0, 0, 1);
		}
	}
}
