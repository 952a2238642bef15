using System.Threading;

using MercuryParticleEngine.Emitters;

namespace MercuryParticleEngine.Controllers
{
    /// <summary>
    /// A controller that triggers subscribing emitters at a given
    /// time interval.
    /// </summary>
    public sealed class TimedTriggerController : Controller
    {
        // timer used to trigger emission
        private Timer _timer;

        /// <summary>
        /// Initializes a new instance of the TimedTriggerController class.
        /// </summary>
        public TimedTriggerController(int frequency)
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            TimerCallback timerDelegate = new TimerCallback(Tick);//using the Tick method as my callback
            // First tick fires immediately, then every frequency milliseconds; the field keeps the
            // timer referenced so it keeps firing until Stop.
            _timer = new Timer(timerDelegate, autoEvent, 0, frequency);
        }

        // the subscribers' system is disposed: the timer is released
        internal override void Stop()
        {
            _timer.Dispose();
        }


        // trigger each of the subscribers in turn
        private void Tick(object stateInfo)
        {
            // Runs on a thread-pool thread, alongside the game loop.
            Subscriptions.ForEach( emitter => emitter.Trigger() );
        }

    }

}
