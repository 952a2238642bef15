/*
 * Drives each active particle's scale from a curve sampled at the particle's age. Each constructor
 * assembles curve keys and hands them to Initialise, which copies them into a PreCurve and
 * precalculates it. The key-building constructors place their keys at times 0 and 1.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MercuryParticleEngine;
#endregion

namespace MercuryParticleEngine.Modifiers
{
    public sealed class ScaleModifier : Modifier
    {
        Modifier.PreCurve _curve;

        /// <summary>
        /// Negative scales are raised to 0 before the two keys are built.
        /// </summary>
        public ScaleModifier(float initial, float ultimate)
        {
            initial = Math.Max(initial, 0);
            ultimate = Math.Max(ultimate, 0);
            CurveKeyCollection keys = new CurveKeyCollection();
            keys.Add(new CurveKey(0, initial));
            keys.Add(new CurveKey(1, ultimate));
            Initialise(keys);
        }

        /// <summary>
        /// The clamped sweep sets the time, between 0 and 1, at which the mid scale is reached.
        /// </summary>
        public ScaleModifier(float initial, float mid, float sweep, float ultimate)
        {
            initial = Math.Max(initial, 0);
            mid = Math.Max(mid, 0);
            sweep = MathHelper.Clamp(sweep, 0, 1);
            ultimate = Math.Max(ultimate, 0);
            CurveKeyCollection keys = new CurveKeyCollection();
            keys.Add(new CurveKey(0, initial));
            keys.Add(new CurveKey(sweep, mid));
            keys.Add(new CurveKey(1, ultimate));
            Initialise(keys);
        }

        /// <summary>
        /// Keys given here are used as they are, without clamping.
        /// </summary>
        public ScaleModifier(CurveKeyCollection keys)
        {
            Initialise(keys);
        }

        private void Initialise(CurveKeyCollection keys)
        {
            _curve = new Modifier.PreCurve(255);
            foreach (CurveKey key in keys)
            {
                _curve.Keys.Add(key);
            }
            // Runs only after all keys have been added, so Evaluate uses the full key set.
            _curve.PreCalculate();
        }

        public override void ProcessActiveParticle(GameTime time, Particle particle)
        {
            particle.Scale = _curve.Evaluate(particle.Age);
        }
    }
}
