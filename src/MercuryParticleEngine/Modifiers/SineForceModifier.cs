using System;

using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Modifiers
{
    /// <summary>
    /// Pushes particles back and forth along a direction with a force that follows a sine of the
    /// game time, like a gusting wind.
    /// </summary>
    public sealed class SineForceModifier : Modifier
    {
        private float _frequency;                                   // Radians per second.
        private float _magnitude;                                   // Peak force, in pixels per second squared.
        private Vector2 _direction;

        public SineForceModifier(float frequency, float magnitude, Vector2 direction)
        {
            _frequency = frequency;
            _magnitude = magnitude;
            _direction = direction;
        }

        public override void ProcessActiveParticle(GameTime time, Particle particle)
        {
            float force = _magnitude * (float)Math.Sin(_frequency * time.TotalGameTime.TotalSeconds);
            float seconds = (float)time.ElapsedGameTime.TotalSeconds;
            particle.Momentum.X += _direction.X * force * seconds;
            particle.Momentum.Y += _direction.Y * force * seconds;
        }
    }
}
