/*
 * A particle modifier that turns each active particle by its rate multiplied by the frame's
 * elapsed seconds. For example, Revolutions 0.5 with a 0.02-second frame passes 0.01 to
 * Particle.Rotate.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MercuryParticleEngine.Modifiers
{
    /// <summary>
    /// Rotates a particle a number of revolutions per second.
    /// </summary>
    public sealed class RotationModifier : Modifier
    {
        private float _rps;

        public float Revolutions
        {
            get { return _rps; }
            set { _rps = value; }
        }

        public RotationModifier(float revolutions)
        {
            _rps = revolutions;
        }

        public override void ProcessActiveParticle(GameTime time, Particle particle)
        {
            particle.Rotate(_rps * (float)time.ElapsedGameTime.TotalSeconds);
        }
    }
}
