// Stand-in for the Microsoft XNA Framework 1.0: 4x4 matrix (row vectors, right-handed).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A row-major 4x4 matrix for row vectors (v * M): a * b applies a, then b. Right-handed;
    /// projections map z to [0, 1]. Rows: 1 = Right, 2 = Up, 3 = -Forward (Backward), 4 = Translation.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity { get { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); } }

        public Vector3 Right { get { return new Vector3(M11, M12, M13); } set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        public Vector3 Up { get { return new Vector3(M21, M22, M23); } set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        public Vector3 Forward { get { return new Vector3(-M31, -M32, -M33); } set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; } }
        public Vector3 Translation { get { return new Vector3(M41, M42, M43); } set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }

        public static Matrix CreateRotationX(float radians)
        {
            float c = MathF.Cos(radians), s = MathF.Sin(radians);
            return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
        }
        public static Matrix CreateRotationY(float radians)
        {
            float c = MathF.Cos(radians), s = MathF.Sin(radians);
            return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
        }
        public static Matrix CreateRotationZ(float radians)
        {
            float c = MathF.Cos(radians), s = MathF.Sin(radians);
            return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        /// <summary>Rotation about a unit axis (not normalised here), counter-clockwise looking down the axis.</summary>
        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float x = axis.X, y = axis.Y, z = axis.Z, c = MathF.Cos(angle), s = MathF.Sin(angle), t = 1.0f - c;
            return new Matrix(t * x * x + c, t * x * y + s * z, t * x * z - s * y, 0,
                              t * x * y - s * z, t * y * y + c, t * y * z + s * x, 0,
                              t * x * z + s * y, t * y * z - s * x, t * z * z + c, 0,
                              0, 0, 0, 1);
        }

        public static Matrix CreateScale(float scale) { return CreateScale(scale, scale, scale); }
        public static Matrix CreateScale(Vector3 scale) { return CreateScale(scale.X, scale.Y, scale.Z); }
        public static Matrix CreateScale(float x, float y, float z) { return new Matrix(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1); }

        public static Matrix CreateTranslation(Vector3 position) { return CreateTranslation(position.X, position.Y, position.Z); }
        public static Matrix CreateTranslation(float x, float y, float z) { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1); }

        /// <summary>Right-handed view matrix: the camera looks down its -Z axis.</summary>
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Vector3.Normalize(cameraPosition - cameraTarget);
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                              -Dot(x, cameraPosition), -Dot(y, cameraPosition), -Dot(z, cameraPosition), 1);
        }

        /// <summary>Right-handed perspective projection; view z from -near to -far maps to 0..1.</summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            // No argument checks are made here, unlike XNA, which throws
            // ArgumentOutOfRangeException when the field of view is not between 0 and π, when the
            // near or far distance is not positive, or when near is not less than far. Here such
            // arguments just give a matrix of odd, infinite or NaN values.
            float ys = 1.0f / MathF.Tan(fieldOfView * 0.5f), d = nearPlaneDistance - farPlaneDistance;
            return new Matrix(ys / aspectRatio, 0, 0, 0, 0, ys, 0, 0, 0, 0, farPlaneDistance / d, -1,
                              0, 0, nearPlaneDistance * farPlaneDistance / d, 0);
        }

        /// <summary>Right-handed orthographic projection; view z from -near to -far maps to 0..1.</summary>
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            float d = zNearPlane - zFarPlane;
            return new Matrix(2.0f / (right - left), 0, 0, 0, 0, 2.0f / (top - bottom), 0, 0, 0, 0, 1.0f / d, 0,
                              (left + right) / (left - right), (top + bottom) / (bottom - top), zNearPlane / d, 1);
        }

        /// <summary>General 4x4 inverse (by cofactors); a singular matrix gives infinities/NaN.</summary>
        public static Matrix Invert(Matrix m)
        {
            float b00 = m.M11 * m.M22 - m.M12 * m.M21, b01 = m.M11 * m.M23 - m.M13 * m.M21, b02 = m.M11 * m.M24 - m.M14 * m.M21;
            float b03 = m.M12 * m.M23 - m.M13 * m.M22, b04 = m.M12 * m.M24 - m.M14 * m.M22, b05 = m.M13 * m.M24 - m.M14 * m.M23;
            float b06 = m.M31 * m.M42 - m.M32 * m.M41, b07 = m.M31 * m.M43 - m.M33 * m.M41, b08 = m.M31 * m.M44 - m.M34 * m.M41;
            float b09 = m.M32 * m.M43 - m.M33 * m.M42, b10 = m.M32 * m.M44 - m.M34 * m.M42, b11 = m.M33 * m.M44 - m.M34 * m.M43;
            float f = 1.0f / (b00 * b11 - b01 * b10 + b02 * b09 + b03 * b08 - b04 * b07 + b05 * b06);
            return new Matrix(
                (m.M22 * b11 - m.M23 * b10 + m.M24 * b09) * f, (m.M13 * b10 - m.M12 * b11 - m.M14 * b09) * f,
                (m.M42 * b05 - m.M43 * b04 + m.M44 * b03) * f, (m.M33 * b04 - m.M32 * b05 - m.M34 * b03) * f,
                (m.M23 * b08 - m.M21 * b11 - m.M24 * b07) * f, (m.M11 * b11 - m.M13 * b08 + m.M14 * b07) * f,
                (m.M43 * b02 - m.M41 * b05 - m.M44 * b01) * f, (m.M31 * b05 - m.M33 * b02 + m.M34 * b01) * f,
                (m.M21 * b10 - m.M22 * b08 + m.M24 * b06) * f, (m.M12 * b08 - m.M11 * b10 - m.M14 * b06) * f,
                (m.M41 * b04 - m.M42 * b02 + m.M44 * b00) * f, (m.M32 * b02 - m.M31 * b04 - m.M34 * b00) * f,
                (m.M22 * b07 - m.M21 * b09 - m.M23 * b06) * f, (m.M11 * b09 - m.M12 * b07 + m.M13 * b06) * f,
                (m.M42 * b01 - m.M41 * b03 - m.M43 * b00) * f, (m.M31 * b03 - m.M32 * b01 + m.M33 * b00) * f);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(
                a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
                a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43, a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
                a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
                a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43, a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
                a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
                a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43, a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
                a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41, a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
                a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43, a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);
        }

        private static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
    }
}
