// Stand-in for the engine's math types, with its conventions: degrees, left-handed, forward is +Z,
// Matrix4x4 indexed mRowColumn with the translation in the last column. System.Numerics does the work.
using System;
using SN = System.Numerics;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 left { get { return new Vector3(-1, 0, 0); } }

		internal SN.Vector3 N { get { return new SN.Vector3(x, y, z); } }

		internal static Vector3 From(SN.Vector3 v)
		{
			return new Vector3(v.X, v.Y, v.Z);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return From(a.N + b.N); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return From(a.N - b.N); }
		public static Vector3 operator *(Vector3 a, float d) { return From(a.N * d); }
		public static Vector3 operator *(float d, Vector3 a) { return From(a.N * d); }

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return From(SN.Vector3.Lerp(a.N, b.N, Mathf.Clamp(t, 0, 1)));
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return SN.Vector3.Distance(a.N, b.N);
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return From(SN.Vector3.Cross(a.N, b.N));
		}

		// As the engine's: a vector too short to normalize gives zero.
		public Vector3 normalized
		{
			get { return N.Length() > 1e-5f ? From(SN.Vector3.Normalize(N)) : zero; }
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public static Quaternion identity { get { return From(SN.Quaternion.Identity); } }

		internal SN.Quaternion N { get { return new SN.Quaternion(x, y, z, w); } }

		internal static Quaternion From(SN.Quaternion q)
		{
			return new Quaternion { x = q.X, y = q.Y, z = q.Z, w = q.W };
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			return From(SN.Quaternion.CreateFromAxisAngle(SN.Vector3.Normalize(axis.N), angle * Mathf.Deg2Rad));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return From(a.N * b.N);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			return Vector3.From(SN.Vector3.Transform(point.N, rotation.N));
		}

		// As the engine does, the result is a unit rotation.
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			SN.Quaternion q = SN.Quaternion.Slerp(a.N, b.N, Mathf.Clamp(t, 0, 1));
			return From(q.Length() > 0 ? SN.Quaternion.Normalize(q) : SN.Quaternion.Identity);
		}
	}

	public struct Matrix4x4
	{
		// Row-vector form of the engine's column-vector matrix: mRC is M(C+1)(R+1).
		internal SN.Matrix4x4 N;

		/// <summary>
		/// These are read-only here, while the engine's mRC members are writable fields. m03, m13,
		/// m23 and m33 are not offered here.
		/// </summary>
		public float m00 { get { return N.M11; } }
		public float m01 { get { return N.M21; } }
		public float m02 { get { return N.M31; } }
		public float m10 { get { return N.M12; } }
		public float m11 { get { return N.M22; } }
		public float m12 { get { return N.M32; } }
		public float m20 { get { return N.M13; } }
		public float m21 { get { return N.M23; } }
		public float m22 { get { return N.M33; } }
		public float m30 { get { return N.M14; } }
		public float m31 { get { return N.M24; } }
		public float m32 { get { return N.M34; } }

		public Matrix4x4 inverse
		{
			get
			{
				SN.Matrix4x4 result;
				SN.Matrix4x4.Invert(N, out result);
				return new Matrix4x4 { N = result };
			}
		}

		/// <summary>
		/// Unlike the engine's MultiplyPoint, this does not divide by w, so results match only for
		/// affine matrices, not projective ones.
		/// </summary>
		public Vector3 MultiplyPoint(Vector3 point)
		{
			return Vector3.From(SN.Vector3.Transform(point.N, N));
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color clear { get { return new Color(0, 0, 0, 0); } }
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min { get { return center - size * 0.5f; } }
		public Vector3 max { get { return center + size * 0.5f; } }
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)Math.PI / 180f;
		public const float Rad2Deg = 180f / (float)Math.PI;

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static float Clamp(float value, float min, float max)
		{
			// Math.Clamp throws when min is greater than max, unlike the engine's Mathf.Clamp,
			// which does not throw.
			return Math.Clamp(value, min, max);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp(t, 0, 1);
		}
	}
}
