using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MercuryParticleEngine.Emitters
{
    /// <summary>
    /// Emits particles into a ParticleSystem from a fixed budget. Trigger (from any thread) only
    /// records the settings in a snapshot; the emitter's update on the game thread emits the
    /// queued snapshots, ages and moves the active particles and runs the modifiers on them. The
    /// base emitter places particles at its position, each heading in a random direction.
    /// </summary>
    public class Emitter
    {
        #region Snapshot

        /// <summary>
        /// The emitter settings at the moment of a trigger; particles are emitted from these, not
        /// from the live settings.
        /// </summary>
        public class Snapshot
        {
            public Vector2 Position;
            public int ParticleLifespan;
            public float ParticleSpeed;
            public float ParticleSpeedRange;
            public Color ParticleColor;
            public float ParticleScale;
            public float ParticleOpacity;
            public int DischargeQuantity;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shared by all emitters; used on the game thread only.
        /// </summary>
        protected static Random Rnd = new Random();

        private LinkedList<Particle> _active = new LinkedList<Particle>();  // Oldest first.
        private LinkedList<Particle> _free = new LinkedList<Particle>();    // The unused budget.
        private List<Modifier> _modifiers = new List<Modifier>();
        private List<Controller> _controllers = new List<Controller>();
        private SnapshotFastQueue _queue;                                   // Locked on itself.
        private bool _stopped;

        #endregion

        #region Settings

        public Vector2 Position { get; set; }
        /// <summary>Milliseconds.</summary>
        public int ParticleLifespan { get; set; }
        /// <summary>Pixels per second.</summary>
        public float ParticleSpeed { get; set; }
        /// <summary>Width of the range, centred on ParticleSpeed, that speeds are drawn from.</summary>
        public float ParticleSpeedRange { get; set; }
        public Color ParticleColor { get; set; }
        public float ParticleScale { get; set; }
        public float ParticleOpacity { get; set; }
        /// <summary>Particles emitted per trigger.</summary>
        public int DischargeQuantity { get; set; }

        #endregion

        /// <summary>
        /// Raised on the game thread when a particle reaches the end of its lifespan, just before
        /// it is retired. During the event the dying particle is FirstActiveParticle, so a handler
        /// can act where it dies (ExplosionController bursts where a firework dies). It is not
        /// raised when the ParticleSystem is disposed.
        /// </summary>
        public event EventHandler Disposing;

        /// <summary>
        /// The oldest active particle (null when none); Next walks the rest.
        /// </summary>
        public LinkedListNode<Particle> FirstActiveParticle
        {
            get { return _active.First; }
        }

        /// <param name="system">The system that updates and draws this emitter.</param>
        /// <param name="budget">The most particles alive at once.</param>
        public Emitter(ParticleSystem system, int budget)
        {
            for (int i = 0; i < budget; i++)
            {
                _free.AddLast(new Particle());
            }
            _queue = new SnapshotFastQueue(budget);
            ParticleLifespan = 1000;
            ParticleColor = Color.White;
            ParticleScale = 1f;
            ParticleOpacity = 1f;
            DischargeQuantity = 1;
            system.Add(this);
        }

        public void ApplyModifier(Modifier modifier)
        {
            _modifiers.Add(modifier);
        }

        public void ApplyController(Controller controller)
        {
            _controllers.Add(controller);
            controller.Subscribe(this);
        }

        #region Trigger

        /// <summary>
        /// Queues an emission at the emitter's position. Safe from any thread.
        /// </summary>
        public void Trigger()
        {
            Snapshot snap = GenerateSnapshot();
            TakeSnapshot(ref snap);
            Enqueue(snap);
        }

        /// <summary>
        /// Queues an emission at the given absolute position. Safe from any thread.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            Snapshot snap = GenerateSnapshot();
            TakeSnapshot(ref snap);
            snap.Position = position;
            Enqueue(snap);
        }

        private void Enqueue(Snapshot snap)
        {
            lock (_queue)
            {
                // A timer tick can still come in as the system is disposed; it is dropped.
                if (!_stopped)
                {
                    _queue.Enqueue(snap);
                }
            }
        }

        private Snapshot Dequeue()
        {
            lock (_queue)
            {
                return _queue.Dequeue();
            }
        }

        /// <summary>
        /// Stops the emitter and its controllers for good; called when its ParticleSystem is
        /// disposed.
        /// </summary>
        internal void Stop()
        {
            lock (_queue)
            {
                _stopped = true;
            }
            foreach (Controller controller in _controllers)
            {
                controller.Stop();
            }
        }

        #endregion

        #region Virtuals

        /// <summary>
        /// Sets the offset from the snapshot position (position) and the unit direction
        /// (orientation) of a new particle; both start at zero.
        /// </summary>
        protected virtual void GetParticlePositionAndOrientation(Snapshot snap, ref Vector2 position, ref Vector2 orientation)
        {
            float angle = (float)Rnd.NextDouble() * MathHelper.TwoPi;
            orientation.X = (float)Math.Sin(angle);
            orientation.Y = (float)Math.Cos(angle);
        }

        protected virtual Snapshot GenerateSnapshot()
        {
            return new Snapshot();
        }

        /// <summary>
        /// Copies the current settings into the snapshot.
        /// </summary>
        protected virtual void TakeSnapshot(ref Snapshot snap)
        {
            snap.Position = Position;
            snap.ParticleLifespan = ParticleLifespan;
            snap.ParticleSpeed = ParticleSpeed;
            snap.ParticleSpeedRange = ParticleSpeedRange;
            snap.ParticleColor = ParticleColor;
            snap.ParticleScale = ParticleScale;
            snap.ParticleOpacity = ParticleOpacity;
            snap.DischargeQuantity = DischargeQuantity;
        }

        #endregion

        #region Update

        /// <summary>
        /// Runs the controllers, emits the queued snapshots, then ages, moves and modifies the
        /// active particles, retiring those that reach the end of their lifespan.
        /// </summary>
        internal void Update(GameTime time)
        {
            foreach (Controller controller in _controllers)
            {
                controller.Update(time, this);
            }

            Snapshot snap;
            while ((snap = Dequeue()) != null)
            {
                Emit(time, snap);
            }

            float milliseconds = (float)time.ElapsedGameTime.TotalMilliseconds;
            LinkedListNode<Particle> node = _active.First;
            while (node != null)
            {
                LinkedListNode<Particle> next = node.Next;
                Particle particle = node.Value;
                particle.Age += milliseconds / particle.Lifespan;
                if (particle.Age >= 1f)
                {
                    Retire(node);
                }
                else
                {
                    particle.Position.X += particle.Momentum.X * milliseconds / 1000f;
                    particle.Position.Y += particle.Momentum.Y * milliseconds / 1000f;
                    foreach (Modifier modifier in _modifiers)
                    {
                        modifier.ProcessActiveParticle(time, particle);
                    }
                }
                node = next;
            }
        }

        private void Emit(GameTime time, Snapshot snap)
        {
            // When the budget is used up, the rest of the discharge is lost.
            for (int i = 0; i < snap.DischargeQuantity && _free.First != null; i++)
            {
                LinkedListNode<Particle> node = _free.First;
                _free.RemoveFirst();
                _active.AddLast(node);

                Vector2 position = Vector2.Zero;
                Vector2 orientation = Vector2.Zero;
                GetParticlePositionAndOrientation(snap, ref position, ref orientation);
                float speed = snap.ParticleSpeed + ((float)Rnd.NextDouble() - 0.5f) * snap.ParticleSpeedRange;

                Particle particle = node.Value;
                particle.Position = new Vector2(snap.Position.X + position.X, snap.Position.Y + position.Y);
                particle.Momentum = new Vector2(orientation.X * speed, orientation.Y * speed);
                particle.Color = Particle.ToVector4(snap.ParticleColor);
                particle.Opacity = snap.ParticleOpacity;
                particle.Scale = snap.ParticleScale;
                particle.Rotation = 0f;
                particle.Lifespan = snap.ParticleLifespan;
                particle.Age = 0f;
                foreach (Modifier modifier in _modifiers)
                {
                    modifier.ProcessNewParticle(time, particle);
                }
            }
        }

        private void Retire(LinkedListNode<Particle> node)
        {
            EventHandler handler = Disposing;
            if (handler != null)
            {
                // The dying particle is moved to the front so that FirstActiveParticle is it.
                _active.Remove(node);
                _active.AddFirst(node);
                handler(this, EventArgs.Empty);
            }
            _active.Remove(node);
            _free.AddLast(node);
        }

        #endregion
    }
}
