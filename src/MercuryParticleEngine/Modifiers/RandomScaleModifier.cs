using System;
using System.Linq;

using Microsoft.Xna.Framework;
using MercuryParticleEngine;

namespace MercuryParticleEngine.Modifiers
{
    /// <summary>
    /// Gives each newly created particle a random scale
    /// between a minimum and a maximum value.
    /// </summary>
    public sealed class RandomScaleModifier : Modifier
    {

        private Random _rnd;

        private float _min;
        private float _max;

        /// <summary>
        /// The minimum scale given to new particles.
        /// </summary>
        public float Min
        {
            get { return _min; }
            // Setters clamp to 0 or above; the constructor stores its arguments unclamped.
            set { _min = Math.Max(value, 0); }
        }

        /// <summary>
        /// The maximum scale given to new particles.
        /// </summary>
        public float Max
        {
            get { return _max; }
            set { _max = Math.Max(value, 0); }
        }

        /// <summary>
        /// Creates a new RandomScaleModifier
        /// </summary>
        /// <param name="min">The minimum scale given to new particles</param>
        /// <param name="max">The maximum scale given to new particles</param>
        public RandomScaleModifier(float min, float max)
        {
            _rnd = new Random();
            _min = min;
            _max = max;
        }

        /// <summary>
        /// Processes a newly created particle.
        /// Called when the emitter creates a new particle
        /// </summary>
        /// <param name="particle">The newly created particle</param>
        public override void ProcessNewParticle(GameTime time, Particle particle)
        {
          // NextDouble is in [0, 1), so scale falls in [min, max): min 0.5, max 1.5 and a draw of
          // 0.25 give 0.75. With min above max the range runs downward.
          particle.Scale = (((float)_rnd.NextDouble()) * (_max - _min) + _min);
        }
    }
}
