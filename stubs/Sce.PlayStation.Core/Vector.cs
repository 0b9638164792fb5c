// Stands in for the device SDK (Sce.PlayStation.Core): the vector math the game calls,
// written from its callers.
using System;

namespace Sce.PlayStation.Core
{
	public struct Vector2
	{
		public float X, Y;

		public static readonly Vector2 Zero = new Vector2(0, 0);

		public Vector2(float X, float Y)
		{
			this.X = X;
			this.Y = Y;
		}

		public static Vector2 Lerp(Vector2 A, Vector2 B, float Amount)
		{
			return A + (B - A) * Amount;
		}

		public static Vector2 operator +(Vector2 A, Vector2 B) { return new Vector2(A.X + B.X, A.Y + B.Y); }
		public static Vector2 operator -(Vector2 A, Vector2 B) { return new Vector2(A.X - B.X, A.Y - B.Y); }
		public static Vector2 operator -(Vector2 A) { return new Vector2(-A.X, -A.Y); }
		public static Vector2 operator *(Vector2 A, float S) { return new Vector2(A.X * S, A.Y * S); }
		public static Vector2 operator /(Vector2 A, float S) { return new Vector2(A.X / S, A.Y / S); }

		public override string ToString() { return "(" + X + ", " + Y + ")"; }
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public static readonly Vector3 Zero = new Vector3(0, 0, 0);
		public static readonly Vector3 One = new Vector3(1, 1, 1);
		public static readonly Vector3 UnitX = new Vector3(1, 0, 0);
		public static readonly Vector3 UnitY = new Vector3(0, 1, 0);
		public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);

		public Vector3(float X, float Y, float Z)
		{
			this.X = X;
			this.Y = Y;
			this.Z = Z;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		/// <summary>Returns a unit copy; this vector is left as it is.</summary>
		public Vector3 Normalize()
		{
			return this / Length();
		}

		public static Vector3 Normalize(Vector3 V) { return V.Normalize(); }

		public static float Dot(Vector3 A, Vector3 B) { return A.X * B.X + A.Y * B.Y + A.Z * B.Z; }
		public static float Dot(ref Vector3 A, ref Vector3 B) { return Dot(A, B); }

		public static Vector3 Cross(Vector3 A, Vector3 B)
		{
			return new Vector3(A.Y * B.Z - A.Z * B.Y, A.Z * B.X - A.X * B.Z, A.X * B.Y - A.Y * B.X);
		}
		public static void Cross(ref Vector3 A, ref Vector3 B, out Vector3 Result) { Result = Cross(A, B); }

		public static void Add(ref Vector3 A, ref Vector3 B, out Vector3 Result) { Result = A + B; }
		public static void Subtract(ref Vector3 A, ref Vector3 B, out Vector3 Result) { Result = A - B; }
		public static void Multiply(ref Vector3 A, float S, out Vector3 Result) { Result = A * S; }

		public static void Lerp(ref Vector3 A, ref Vector3 B, float Amount, out Vector3 Result)
		{
			Result = A + (B - A) * Amount;
		}

		public static Vector3 operator +(Vector3 A, Vector3 B) { return new Vector3(A.X + B.X, A.Y + B.Y, A.Z + B.Z); }
		public static Vector3 operator -(Vector3 A, Vector3 B) { return new Vector3(A.X - B.X, A.Y - B.Y, A.Z - B.Z); }
		public static Vector3 operator -(Vector3 A) { return new Vector3(-A.X, -A.Y, -A.Z); }
		public static Vector3 operator *(Vector3 A, float S) { return new Vector3(A.X * S, A.Y * S, A.Z * S); }
		public static Vector3 operator *(float S, Vector3 A) { return A * S; }
		public static Vector3 operator /(Vector3 A, float S) { return new Vector3(A.X / S, A.Y / S, A.Z / S); }

		public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;

		public static readonly Vector4 Zero = new Vector4(0, 0, 0, 0);
		public static readonly Vector4 One = new Vector4(1, 1, 1, 1);

		public Vector4(float X, float Y, float Z, float W)
		{
			this.X = X;
			this.Y = Y;
			this.Z = Z;
			this.W = W;
		}

		public Vector4(Vector3 V, float W) : this(V.X, V.Y, V.Z, W)
		{
		}

		public Vector3 Xyz { get { return new Vector3(X, Y, Z); } }

		public static float Dot(Vector4 A, Vector4 B) { return A.X * B.X + A.Y * B.Y + A.Z * B.Z + A.W * B.W; }

		public static bool operator ==(Vector4 A, Vector4 B) { return A.X == B.X && A.Y == B.Y && A.Z == B.Z && A.W == B.W; }
		public static bool operator !=(Vector4 A, Vector4 B) { return !(A == B); }
		public override bool Equals(object O) { return O is Vector4 && (Vector4)O == this; }
		public override int GetHashCode() { return HashCode.Combine(X, Y, Z, W); }

		public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ", " + W + ")"; }
	}

	public struct Rectangle
	{
		public float X, Y, Width, Height;

		public Rectangle(float X, float Y, float Width, float Height)
		{
			this.X = X;
			this.Y = Y;
			this.Width = Width;
			this.Height = Height;
		}
	}
}
