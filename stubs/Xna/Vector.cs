// Stand-in for the Microsoft XNA Framework 1.0: 2-, 3- and 4-component vectors (row vectors, right-handed).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A two-component vector. Transform treats it as a row vector (x, y, 0, 1) times the matrix.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(0.0f, 0.0f); } }
        public static Vector2 One { get { return new Vector2(1.0f, 1.0f); } }
        public static Vector2 UnitX { get { return new Vector2(1.0f, 0.0f); } }
        public static Vector2 UnitY { get { return new Vector2(0.0f, 1.0f); } }

        public float Length() { return MathF.Sqrt(X * X + Y * Y); }

        /// <summary>Returns the unit vector; a zero vector gives NaN components.</summary>
        public static Vector2 Normalize(Vector2 v) { float f = 1.0f / v.Length(); return new Vector2(v.X * f, v.Y * f); }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float amount) { return new Vector2(a.X + (b.X - a.X) * amount, a.Y + (b.Y - a.Y) * amount); }
        public static float DistanceSquared(Vector2 a, Vector2 b) { float dx = a.X - b.X, dy = a.Y - b.Y; return dx * dx + dy * dy; }
        public static void Add(ref Vector2 a, ref Vector2 b, out Vector2 result) { result = new Vector2(a.X + b.X, a.Y + b.Y); }
        public static void Multiply(ref Vector2 v, float s, out Vector2 result) { result = new Vector2(v.X * s, v.Y * s); }
        public static void Transform(ref Vector2 v, ref Matrix m, out Vector2 result)
        {
            result = new Vector2(v.X * m.M11 + v.Y * m.M21 + m.M41, v.X * m.M12 + v.Y * m.M22 + m.M42);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator -(Vector2 v) { return new Vector2(-v.X, -v.Y); }
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
        public static Vector2 operator *(float s, Vector2 v) { return new Vector2(v.X * s, v.Y * s); }
        public static Vector2 operator /(Vector2 v, float s) { return new Vector2(v.X / s, v.Y / s); }
        /// <summary>
        /// Unlike XNA, this stub overrides neither Equals nor GetHashCode, so Equals(object) and
        /// hashing come from ValueType instead of comparing X and Y as this operator does.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1}}}", X, Y); }
    }

    /// <summary>
    /// A three-component vector. Transform treats it as a row vector (x, y, z, 1) times the matrix;
    /// Forward is -Z (right-handed).
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero { get { return new Vector3(0.0f, 0.0f, 0.0f); } }
        public static Vector3 One { get { return new Vector3(1.0f, 1.0f, 1.0f); } }
        public static Vector3 Up { get { return new Vector3(0.0f, 1.0f, 0.0f); } }
        public static Vector3 Right { get { return new Vector3(1.0f, 0.0f, 0.0f); } }
        public static Vector3 Forward { get { return new Vector3(0.0f, 0.0f, -1.0f); } }

        public float LengthSquared() { return X * X + Y * Y + Z * Z; }

        /// <summary>Makes this a unit vector; a zero vector gives NaN components.</summary>
        public void Normalize() { this = Normalize(this); }
        public static Vector3 Normalize(Vector3 v) { float f = 1.0f / MathF.Sqrt(v.LengthSquared()); return new Vector3(v.X * f, v.Y * f, v.Z * f); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        public static float Distance(Vector3 a, Vector3 b) { return MathF.Sqrt(DistanceSquared(a, b)); }
        public static float DistanceSquared(Vector3 a, Vector3 b) { return (a - b).LengthSquared(); }
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }
        /// <summary>Transforms by the upper 3x3 part only (no translation).</summary>
        public static Vector3 TransformNormal(Vector3 v, Matrix m)
        {
            return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator *(float s, Vector3 v) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator /(Vector3 v, float s) { return new Vector3(v.X / s, v.Y / s, v.Z / s); }
        /// <summary>
        /// As with Vector2, Equals and GetHashCode are not overridden here, unlike XNA, so they
        /// come from ValueType.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2}}}", X, Y, Z); }
    }

    /// <summary>
    /// A four-component vector. Transform treats it as a row vector times the matrix (w = 1 for a Vector3).
    /// </summary>
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static Vector4 Zero { get { return new Vector4(0.0f, 0.0f, 0.0f, 0.0f); } }

        public static Vector4 Transform(Vector3 v, Matrix m) { return Transform(new Vector4(v.X, v.Y, v.Z, 1.0f), m); }
        public static Vector4 Transform(Vector4 v, Matrix m)
        {
            return new Vector4(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
                               v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);
        }

        public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
        public static Vector4 operator *(Vector4 v, float s) { return new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s); }
        /// <summary>
        /// Unlike XNA, Vector4 has no ToString override here, so it prints the type name instead of
        /// {X:.. Y:.. Z:.. W:..}, and Equals and GetHashCode come from ValueType.
        /// </summary>
        public static bool operator ==(Vector4 a, Vector4 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
        public static bool operator !=(Vector4 a, Vector4 b) { return !(a == b); }
    }
}
