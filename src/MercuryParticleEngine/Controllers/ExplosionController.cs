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
        private Emitter _emitter;										// The explosion emitter.

        // Initializes a new instance of the ExplosionController class.
        // <param name="emitter">The explosion emitter.</param>
        public ExplosionController(Emitter emitter)
        {
            _emitter = emitter;
            // Follow-up bursts are fired from Disposing, not from any per-frame check.
            emitter.Disposing += Disposed;
        }

        // Event handler for the disposed event.
        // <param name="sender">The object that initiated the event.</param>
        // <param name="e">The event arguments.</param>
        private void Disposed(object sender, EventArgs e)
        {
            // trigger each subscribed emitter at the first active particle's position
            Subscriptions.ForEach(emitter => emitter.Trigger(_emitter.FirstActiveParticle.Value.Position));
        }
    }
}
