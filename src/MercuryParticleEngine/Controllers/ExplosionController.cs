using MercuryParticleEngine.Emitters;
using System;

namespace MercuryParticleEngine.Controllers
{
    /// <summary>
    /// When the watched emitter is disposed, this triggers every subscribed emitter at the position
    /// of that emitter's first active particle.
    /// </summary>
    public sealed class ExplosionController : Controller
    {
        private Emitter _watched;										// The watched emitter.

        // Initializes a new instance of the ExplosionController class.
        // <param name="watched">The watched emitter.</param>
        public ExplosionController(Emitter watched)
        {
            _watched = watched;
            // Follow-up bursts are fired from Disposing, not from any per-frame check.
            watched.Disposing += Disposed;
        }

        // Event handler for the disposed event.
        // <param name="sender">The object that initiated the event.</param>
        // <param name="e">The event arguments.</param>
        private void Disposed(object sender, EventArgs e)
        {
            // trigger each subscribed emitter at the first active particle's position
            Subscriptions.ForEach(emitter => emitter.Trigger(_watched.FirstActiveParticle.Value.Position));
        }
    }
}
