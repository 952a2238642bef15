using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Modifiers
{
    /// <summary>
    /// This modifier causes particles to slow down.
    /// This technique mimics air resistance.
    /// </summary>
    public sealed class AtmosphereModifier : Modifier
    {
        float _density;

        /// <summary>
        /// Initializes a new AtmosphereModifier.
        /// </summary>
        /// <param name="density">The "thickness" of the atmosphere". -
        /// This value is clamped between 0 (no air resistance) and 1
        /// (most air resistance)</param>
        public AtmosphereModifier(float density)
        {
            // Keeps the per-call factor in [0.8, 1], so momentum never grows or reverses.
            _density = MathHelper.Clamp(density, 0, 1);
        }

        /// <summary>
        /// Processes an active particle.
        /// </summary>
        /// <param name="time">GameTime.</param>
        /// <param name="particle">The active particle to process.</param>
        public override void ProcessActiveParticle(GameTime time, Particle particle)
        {
            // Applied once per call, and time is not used. Density 1 keeps 80% of momentum per
            // call, 0.5 keeps 90%, so the slowdown per second follows the processing rate.
            Vector2.Multiply(ref particle.Momentum,
                1f - (_density * .2f), out particle.Momentum);
        }
    }
}
