using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MercuryParticleEngine.Modifiers
{
    /// <summary>
    /// Blends a particle's colour over its life from the initial colour to the ultimate one,
    /// optionally through a middle colour reached at the sweep point.
    /// </summary>
    public sealed class ColorModifier : Modifier
    {
        private Vector4 _initial;
        private Vector4 _mid;
        private float _sweep;                                       // Age at which the middle colour is reached.
        private Vector4 _ultimate;

        public ColorModifier(Color initial, Color ultimate)
            : this(initial, initial, 0f, ultimate)
        {
        }

        public ColorModifier(Color initial, Color mid, float sweep, Color ultimate)
        {
            _initial = Particle.ToVector4(initial);
            _mid = Particle.ToVector4(mid);
            _sweep = MathHelper.Clamp(sweep, 0f, 1f);
            _ultimate = Particle.ToVector4(ultimate);
        }

        public override void ProcessActiveParticle(GameTime time, Particle particle)
        {
            // Active particles are younger than 1, so neither division below is by zero.
            if (particle.Age < _sweep)
            {
                float amount = particle.Age / _sweep;
                particle.Color = _initial * (1f - amount) + _mid * amount;
            }
            else
            {
                float amount = (particle.Age - _sweep) / (1f - _sweep);
                particle.Color = _mid * (1f - amount) + _ultimate * amount;
            }
        }
    }
}
