using System.Collections.Generic;

using Microsoft.Xna.Framework;

using MercuryParticleEngine.Emitters;

namespace MercuryParticleEngine
{
    /// <summary>
    /// Base of the controllers that trigger emitters. An emitter subscribes through
    /// Emitter.ApplyController, which also keeps the controller (and so its timer) alive.
    /// </summary>
    public abstract class Controller
    {
        // Copy on write: a subscription publishes a new list and a published list is never changed,
        // so a timer thread walking Subscriptions while the game thread subscribes sees the old or
        // the new list, never one being changed.
        private volatile List<Emitter> _subscriptions = new List<Emitter>();

        /// <summary>
        /// The subscribed emitters; do not add to the list returned.
        /// </summary>
        protected List<Emitter> Subscriptions
        {
            get { return _subscriptions; }
        }

        internal void Subscribe(Emitter emitter)
        {
            List<Emitter> subscriptions = new List<Emitter>(_subscriptions);
            subscriptions.Add(emitter);
            _subscriptions = subscriptions;
        }

        /// <summary>
        /// Called on the game thread by each subscribed emitter's update, before it emits.
        /// </summary>
        internal virtual void Update(GameTime time, Emitter emitter)
        {
        }

        /// <summary>
        /// Called when a subscribed emitter stops for good, as its ParticleSystem is disposed.
        /// </summary>
        internal virtual void Stop()
        {
        }
    }
}
