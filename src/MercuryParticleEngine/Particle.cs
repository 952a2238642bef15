using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MercuryParticleEngine
{
    /// <summary>
    /// One particle. It is a class so that the changes modifiers make to it stick; Position,
    /// Momentum and Color are fields so that modifiers can write their components and pass them by
    /// ref.
    /// </summary>
    public sealed class Particle
    {
        public Vector2 Position;                                    // Screen position, in pixels.
        public Vector2 Momentum;                                    // Velocity, in pixels per second.
        public Vector4 Color;                                       // Colour, drawn multiplied by Opacity.
        public float Opacity;
        public float Scale;

        private float _age;                                         // 0 at birth, 1 at the end of the lifespan.
        internal float Rotation;                                    // Radians, used when drawing.
        internal int Lifespan;                                      // Milliseconds, taken from the snapshot.

        /// <summary>
        /// Age as a fraction of the lifespan: 0 when emitted, 1 when the particle is retired.
        /// </summary>
        public float Age
        {
            get { return _age; }
            internal set { _age = value; }
        }

        /// <summary>
        /// Adds the given angle (radians) to the particle's rotation.
        /// </summary>
        public void Rotate(float angle)
        {
            Rotation += angle;
        }

        /// <summary>
        /// The colour with each byte mapped to 0..1, the form particles hold colours in.
        /// </summary>
        internal static Vector4 ToVector4(Color color)
        {
            return new Vector4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }
    }
}
