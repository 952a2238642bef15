using System;

using Microsoft.Xna.Framework;

using MercuryParticleEngine;

namespace MercuryParticleEngine.Modifiers
{
    /// <summary>
    /// Overrides the <see cref="Modifier"/> base class to act
    /// as a constant force, such as gravity or acceleration.
    /// </summary>
    public sealed class GravityModifier : Modifier
    {
        private Vector2 _gravity;

        /// <summary>
        /// Returns a newly initialized instance of the <see cref="GravityModifier"/>
        /// class using the given angle and strength.
        /// </summary>
        public GravityModifier(float angle, float strength)
        {
            // The angle is in radians; sine goes to X and cosine to Y, so angle 0 points along +Y.
            // For example, angle π/2 with strength 10 gives (10, 0).
            _gravity = new Vector2((float)Math.Sin(angle) * strength, (float)Math.Cos(angle) * strength);
        }



        /// <summary>
        /// Intended for internal use only.
        /// Overrides the <see cref="Modifier"/> base class to define
        /// the update characteristics of this modifier.
        /// </summary>
        public override void ProcessActiveParticle(GameTime time, Particle particle)
        {
            // Adds the force times elapsed seconds to the momentum. Strength 100 over a 0.016 s
            // frame adds 1.6, so the effect does not depend on frame rate.
            Vector2 result;
            Vector2.Multiply(ref _gravity, (float)time.ElapsedGameTime.TotalSeconds, out result);
            Vector2.Add(ref particle.Momentum, ref result, out particle.Momentum);
        }
    }
}
