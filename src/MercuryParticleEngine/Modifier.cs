using Microsoft.Xna.Framework;

namespace MercuryParticleEngine
{
    /// <summary>
    /// Base of the modifiers an emitter applies to its particles, in the order they were applied.
    /// Each subclass overrides one or both hooks; the base ones do nothing.
    /// </summary>
    public abstract class Modifier
    {
        /// <summary>
        /// A curve sampled once over 0..1 into a table, so that evaluating it per particle and
        /// frame is a lookup.
        /// </summary>
        protected class PreCurve : Curve
        {
            private float[] _samples;

            public PreCurve(int samples)
            {
                _samples = new float[samples];
            }

            /// <summary>
            /// Samples the curve; call once after every key has been added.
            /// </summary>
            public void PreCalculate()
            {
                for (int i = 0; i < _samples.Length; i++)
                {
                    _samples[i] = base.Evaluate(i / (float)(_samples.Length - 1));
                }
            }

            /// <summary>
            /// The nearest sample to the position, which is clamped to 0..1.
            /// </summary>
            public new float Evaluate(float position)
            {
                position = MathHelper.Clamp(position, 0f, 1f);
                return _samples[(int)(position * (_samples.Length - 1) + 0.5f)];
            }
        }

        /// <summary>
        /// Called once for each particle when it is emitted.
        /// </summary>
        public virtual void ProcessNewParticle(GameTime time, Particle particle)
        {
        }

        /// <summary>
        /// Called every update for each particle that is still alive.
        /// </summary>
        public virtual void ProcessActiveParticle(GameTime time, Particle particle)
        {
        }
    }
}
