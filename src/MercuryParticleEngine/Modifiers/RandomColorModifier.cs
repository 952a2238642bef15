/*
 * Gives each new particle a random colour as it is emitted, setting its X, Y and Z colour
 * components to independent draws from one Random per modifier.
 */
namespace MercuryParticleEngine.Modifiers
{
    using System;
    using Microsoft.Xna.Framework;

    // ************************************************** //
    public sealed class RandomColorModifier : Modifier
    {
        // Used to generate color components
        private Random _rnd;

        // ---------------------------------------------- //
        public RandomColorModifier()
        {
            this._rnd = new Random();
        }

        // ---------------------------------------------- //
        // Inherited virtual methods                      //
        // ---------------------------------------------- //
        public override void ProcessNewParticle(GameTime time, Particle particle)
        {
            // NextDouble yields values in [0, 1), so each channel stays within that range; other
            // components keep their values.
            particle.Color.X = (float)this._rnd.NextDouble();
            particle.Color.Y = (float)this._rnd.NextDouble();
            particle.Color.Z = (float)this._rnd.NextDouble();
        }

        // ---------------------------------------------- //
    }
    // ************************************************** //
}
