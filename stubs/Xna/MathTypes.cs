// Stand-in for the Microsoft XNA Framework 1.0: MathHelper, Rectangle, BoundingSphere, PlayerIndex and curves.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Single-precision math constants and helpers.
    /// </summary>
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2.0);
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float PiOver4 = (float)(Math.PI / 4.0);

        public static float Clamp(float value, float min, float max) { return value > max ? max : (value < min ? min : value); }
        public static float ToRadians(float degrees) { return degrees * (Pi / 180.0f); }
        public static float ToDegrees(float radians) { return radians * (180.0f / Pi); }
    }

    /// <summary>
    /// An integer rectangle: position (X, Y) of the top-left corner and size.
    /// </summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
    }

    /// <summary>
    /// A bounding sphere; only its centre is used.
    /// </summary>
    public struct BoundingSphere
    {
        public Vector3 Center;
    }

    /// <summary>
    /// Identifies a game pad.
    /// </summary>
    public enum PlayerIndex
    {
        One = 0,
    }

    /// <summary>
    /// A key of a Curve: a value at a position.
    /// </summary>
    public class CurveKey
    {
        private float m_Position;
        private float m_Value;

        public CurveKey(float position, float value) { m_Position = position; m_Value = value; }

        public float Position { get { return m_Position; } }
        public float Value { get { return m_Value; } }
    }

    /// <summary>
    /// The keys of a Curve, kept sorted by position (a key goes after keys at the same position).
    /// </summary>
    public class CurveKeyCollection : IEnumerable<CurveKey>
    {
        private List<CurveKey> m_Keys = new List<CurveKey>();

        public int Count { get { return m_Keys.Count; } }
        public CurveKey this[int index] { get { return m_Keys[index]; } }

        public void Add(CurveKey item)
        {
            int i = m_Keys.Count;
            while (i > 0 && m_Keys[i - 1].Position > item.Position)
            {
                i--;
            }
            m_Keys.Insert(i, item);
        }

        public IEnumerator<CurveKey> GetEnumerator() { return m_Keys.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Keys.GetEnumerator(); }
    }

    /// <summary>
    /// A curve through keys: linear between keys, constant at the first/last key's value outside them.
    /// </summary>
    public class Curve
    {
        private CurveKeyCollection m_Keys = new CurveKeyCollection();

        public CurveKeyCollection Keys { get { return m_Keys; } }

        /// <summary>Returns the value at position; 0 for a curve without keys.</summary>
        public float Evaluate(float position)
        {
            int n = m_Keys.Count;
            if (n == 0)
            {
                return 0.0f;
            }
            if (position <= m_Keys[0].Position)
            {
                return m_Keys[0].Value;
            }
            if (position >= m_Keys[n - 1].Position)
            {
                return m_Keys[n - 1].Value;
            }
            int i = 0;
            while (m_Keys[i + 1].Position <= position)
            {
                i++;
            }
            CurveKey a = m_Keys[i], b = m_Keys[i + 1];
            return a.Value + (b.Value - a.Value) * (position - a.Position) / (b.Position - a.Position);
        }
    }
}
