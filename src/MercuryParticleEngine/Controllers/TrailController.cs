using System.Collections.Generic;

using Microsoft.Xna.Framework;

using MercuryParticleEngine.Emitters;

namespace MercuryParticleEngine.Controllers
{
    /// <summary>
    /// Triggers each subscribed emitter at the position of every live particle of the watched
    /// emitter, once per interval of game time. It runs in the subscribers' update on the game
    /// thread rather than on a timer, as walking the watched emitter's particles from another
    /// thread would race with their update.
    /// </summary>
    public sealed class TrailController : Controller
    {
        private Emitter _watched;
        private int _frequency;                                     // Milliseconds between triggers.
        private double _elapsed;                                    // Milliseconds since the last trigger.

        public TrailController(Emitter watched, int frequency)
        {
            _watched = watched;
            _frequency = frequency;
        }

        internal override void Update(GameTime time, Emitter emitter)
        {
            for (_elapsed += time.ElapsedGameTime.TotalMilliseconds; _elapsed >= _frequency; _elapsed -= _frequency)
            {
                for (LinkedListNode<Particle> node = _watched.FirstActiveParticle; node != null; node = node.Next)
                {
                    emitter.Trigger(node.Value.Position);
                }
            }
        }
    }
}
