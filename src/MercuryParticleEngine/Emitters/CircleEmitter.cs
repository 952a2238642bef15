namespace MercuryParticleEngine.Emitters
{
    #region Using Statements
    using Microsoft.Xna.Framework;
    using System;
    #endregion

    /// <summary>
    /// Emits particles from points within a circle.
    /// </summary>
    public sealed class CircleEmitter : Emitter
    {
        #region Private Class Snapshot
        /// <summary>
        /// Stores desired properties when a snapshot is taken.
        /// </summary>
        private class CircleSnapshot : Emitter.Snapshot
        {
            #region Private Fields

            /// <summary>
            /// Copies of the emitter settings made by TakeSnapshot; particle placement reads these,
            /// not the live fields.
            /// </summary>
            private float _radius;
            private bool _ring;

            #endregion

            #region Public Properties

            /// <summary>
            /// Radius of the circle.
            /// </summary>
            public float Radius
            {
                get { return _radius; }
                set { _radius = value; }
            }

            /// <summary>
            /// True to emit from the circle perimeter only; false to emit from
            /// anywhere inside of it.
            /// </summary>
            public bool Ring
            {
                get { return _ring; }
                set { _ring = value; }
            }

            #endregion
        }
        #endregion

        #region Private Fields

        private float _radius;
        private bool _ring;

        #endregion

        #region Public Properties

        /// <summary>
        /// Radius of the circle, in pixels.
        /// </summary>
        public float Radius
        {
            get { return _radius; }
            // Negative radii become 0; with 0, every particle starts at the emitter's origin.
            set { _radius = Math.Max(value, 0f); }
        }

        /// <summary>
        /// True to emit particles from the circle perimeter only; 
        /// false to emit from anywhere within it.
        /// </summary>
        public bool Ring
        {
            get { return _ring; }
            set { _ring = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates an emitter that determines particle position using
        /// points and directions within a circle.
        /// </summary>
        /// <param name="system">The ParticleSystem into which we emit.</param>
        /// <param name="budget">The number of particles in our pool.</param>
        /// <param name="radius">The radius of the circle (pixels).</param>
        /// <param name="ring">True to emit from the circle perimeter only;
        /// false to emit from anywhere within the circle.</param>
        public CircleEmitter(ParticleSystem system, int budget, float radius, bool ring) : base(system, budget) 
        {
            _radius = radius;
            _ring = ring;
        }

        #endregion

        #region Particle Reset

        /// <summary>
        /// Sets the starting position and orientation for a newborn particle.
        /// </summary>
        /// <param name="snap">
        /// Snapshot from which to retrieve current emitter settings.
        /// </param>
        /// <param name="position">
        /// Receives the position for our new particle, relative to the emitter.
        /// </param>
        /// <param name="orientation">
        /// Receives the normalized orientation for our new particle.
        /// </param>
        protected override void GetParticlePositionAndOrientation(
                                Emitter.Snapshot snap,
                                ref Vector2 position, ref Vector2 orientation)
        {
            // The cast holds only for snapshots made by GenerateSnapshot below; any other
            // Emitter.Snapshot type throws InvalidCastException.
            CircleEmitter.CircleSnapshot circleSnap = (CircleEmitter.CircleSnapshot)snap;

            // Get a random angle (in radians).
            float angle = (float)Emitter.Rnd.NextDouble() * MathHelper.TwoPi;

            // Treat the angle as a direction vector.
            orientation.X = (float)Math.Sin(angle);
            // Sine for X and cosine for Y: angle 0 points along +Y and π/2 along +X. The vector is
            // unit length up to float rounding.
            orientation.Y = (float)Math.Cos(angle);

            // Multiply the angle by a radius distance.
            float distance = circleSnap.Radius;
            // Scaling the radius uniformly bunches particles toward the centre: half of them land
            // within half the radius, which is only a quarter of the area.
            if (!circleSnap.Ring)
            {
                distance *= (float)Emitter.Rnd.NextDouble();
            }
            // Position uses the same angle as orientation, so each particle's orientation points
            // away from the centre.
            position.X = (float)Math.Sin(angle) * distance;
            position.Y = (float)Math.Cos(angle) * distance;
        }

        #endregion

        #region Snapshot

        /// <summary>
        /// Instantiates a snapshot.
        /// </summary>
        /// <returns>
        /// A CircleEmitter.CircleSnapshot which is used to store any
        /// desired properties when a snapshot is taken.
        /// </returns>
        protected override Emitter.Snapshot GenerateSnapshot()
        {
            // Must stay a CircleSnapshot, since the casts in GetParticlePositionAndOrientation and
            // TakeSnapshot rely on it.
            return new CircleEmitter.CircleSnapshot();
        }

        /// <summary>
        /// Stores current emitter settings.
        /// </summary>
        /// <param name="snap">
        /// Snapshot into which current settings will be stored.
        /// </param>
        protected override void TakeSnapshot(ref Emitter.Snapshot snap)
        {
            // Base class stores its settings first.
            base.TakeSnapshot(ref snap);

            // Now we store ours too.
            CircleEmitter.CircleSnapshot circleSnap = (CircleEmitter.CircleSnapshot)snap;
            // Later changes to Radius or Ring leave this snapshot as it is.
            circleSnap.Radius = _radius;
            circleSnap.Ring = _ring;
        }

        #endregion
    }
}
