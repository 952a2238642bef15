// Stand-in for the Microsoft XNA Framework 1.0: 32-bit RGBA colour.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A colour of four bytes R, G, B, A (4 bytes in memory). default is transparent black;
    /// the named colours have the System.Drawing values.
    /// </summary>
    public struct Color
    {
        /// <summary>
        /// The fields lie in memory as R, G, B, A, the byte order Texture.Save reads pixels in;
        /// XNA's Color packs ARGB into one 32-bit value, which on little-endian machines lies in
        /// memory as B, G, R, A.
        /// </summary>
        private byte m_R;
        private byte m_G;
        private byte m_B;
        private byte m_A;

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { m_R = r; m_G = g; m_B = b; m_A = a; }
        /// <summary>Components from 0..1, clamped, mapped to 0..255 (rounded).</summary>
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }

        public byte R { get { return m_R; } }
        public byte G { get { return m_G; } }
        public byte B { get { return m_B; } }
        public byte A { get { return m_A; } }

        public static Color Azure { get { return new Color(240, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color BlueViolet { get { return new Color(138, 43, 226); } }
        public static Color BurlyWood { get { return new Color(222, 184, 135); } }
        public static Color Crimson { get { return new Color(220, 20, 60); } }
        public static Color DarkBlue { get { return new Color(0, 0, 139); } }
        public static Color Goldenrod { get { return new Color(218, 165, 32); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47); } }
        public static Color Honeydew { get { return new Color(240, 255, 240); } }
        public static Color HotPink { get { return new Color(255, 105, 180); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0); } }
        public static Color PowderBlue { get { return new Color(176, 224, 230); } }
        public static Color Purple { get { return new Color(128, 0, 128); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Wheat { get { return new Color(245, 222, 179); } }
        public static Color White { get { return new Color(255, 255, 255); } }

        private static byte ToByte(float value) { return (byte)MathF.Round(Math.Clamp(value, 0.0f, 1.0f) * 255.0f); }
    }
}
