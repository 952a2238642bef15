using System;

using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Emitters
{
    /// <summary>
    /// Emits particles from the emitter's position in directions spread evenly around one
    /// direction.
    /// </summary>
    public sealed class SprayEmitter : Emitter
    {
        private float _direction;                                   // Radians; 0 points along +Y, π up the screen.
        private float _spread;                                      // Radians; the full width of the spray.

        public SprayEmitter(ParticleSystem system, int budget, float direction, float spread)
            : base(system, budget)
        {
            _direction = direction;
            _spread = spread;
        }

        protected override void GetParticlePositionAndOrientation(Snapshot snap, ref Vector2 position, ref Vector2 orientation)
        {
            float angle = _direction + ((float)Rnd.NextDouble() - 0.5f) * _spread;
            // Sine for X and cosine for Y, as the other emitters and GravityModifier use.
            orientation.X = (float)Math.Sin(angle);
            orientation.Y = (float)Math.Cos(angle);
        }
    }
}
