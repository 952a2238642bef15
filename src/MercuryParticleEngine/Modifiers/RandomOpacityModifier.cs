/*
 * Gives each newly created particle an opacity drawn from [0, 1) by this modifier's own random
 * generator.
 */
using System;

using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Modifiers
{
    public sealed class RandomOpacityModifier : Modifier
    {
        private Random _rnd;

        public RandomOpacityModifier()
        {
            _rnd = new Random();
        }
        
        public override void ProcessNewParticle(GameTime time, Particle particle)
        {
            particle.Opacity = (float)_rnd.NextDouble();
        }

    }

}
