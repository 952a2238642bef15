using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Modifiers
{
    /// <summary>
    /// A modifier that will control the alpha value of a particle through
    /// its life time.
    /// </summary>
    public sealed class OpacityModifier : Modifier
    {
        private Modifier.PreCurve _curve;

        /// <summary>
        /// Creates an opacity modifier that goes from the initial value to the
        /// mid value at the sweep point, then on to the ultimate value.
        /// </summary>
        public OpacityModifier(float initial, float mid, float sweep, float ultimate)
        {
            // Inputs are clamped to 0..1, so a sweep outside that range pins the mid key onto an
            // end key; for example, a sweep of 1.4 becomes 1.
            initial = MathHelper.Clamp(initial, 0.0f, 1.0f);
            mid = MathHelper.Clamp(mid, 0.0f, 1.0f);
            sweep = MathHelper.Clamp(sweep, 0.0f, 1.0f);
            ultimate = MathHelper.Clamp(ultimate, 0.0f, 1.0f);

            CurveKeyCollection keys = new CurveKeyCollection();
            // Example: initial 1, mid 1, sweep 0.8, ultimate 0 keeps the particle opaque for the
            // first 80 percent of the 0..1 span, then takes it to 0.
            keys.Add(new CurveKey(0, initial));
            keys.Add(new CurveKey(sweep, mid));
            keys.Add(new CurveKey(1, ultimate));

            Initialise(keys);
        }

        public OpacityModifier(float initial, float ultimate)
        {
            initial = MathHelper.Clamp(initial, 0.0f, 1.0f);
            ultimate = MathHelper.Clamp(ultimate, 0.0f, 1.0f);

            CurveKeyCollection keys = new CurveKeyCollection();
            keys.Add(new CurveKey(0, initial));
            keys.Add(new CurveKey(1, ultimate));

            Initialise(keys);
        }


        /// <summary>
        /// Creates an opacity modifier that will change the alpha value over
        /// time based on the provided collection of keys.
        /// </summary>
        public OpacityModifier(CurveKeyCollection keys)
        {
            // Keys given here are used as they are, without clamping.
            Initialise(keys);
        }

        private void Initialise(CurveKeyCollection keys)
        {
            _curve = new Modifier.PreCurve(255);
            foreach (CurveKey key in keys)
                _curve.Keys.Add(key);

            // Keys are copied and precalculated once here, so adding to the passed collection
            // afterwards has no effect on the curve.
            _curve.PreCalculate();
        }

        /// <summary>
        /// The opacity modifier directly updates the Opacity value of the
        /// particle.
        /// </summary>
        /// <param name="time">
        /// Time passed since the last call by Update.
        /// </param>
        /// <param name="particle">The particle to be modified</param>
        public override void ProcessActiveParticle(GameTime time, Particle particle)
        {
            particle.Opacity = _curve.Evaluate(particle.Age);
        }
    }
}
