using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Xml.XPath;

namespace MercuryParticleEngine.Emitters
{
    /// <summary>
    /// Emits particles from random points on a line segment centred on the emitter, turned by Angle
    /// about Z.
    /// </summary>
    public sealed class LineEmitter : Emitter
    {
        private float _length;												// The length of the line emitter.
        private float _angle;												// The angle of the line (in radians).
        private Vector2 _normal;											// The initial particle orientation.

        // Gets or sets the length of the line emitter.
        public float Length { get { return _length; } set { _length = Math.Max(value, 1f); } }

        // Gets or sets the angle of the line (in radians).
        public float Angle { get { return _angle; } set { _angle = value; } }

        // Gets or sets the initial particle orientation.
        public Vector2 Normal { get { return _normal; } set { _normal = value; } }

        // Initializes a new instance of the LineEmitter class.
        // <param name="system">The system associated with the emitter.</param>
        // <param name="budget">The maximum number of particles allowed.</param>
        // <param name="length">The length of the line emitter.</param>
        // <param name="angle">The angle of the line emitter.</param>
        public LineEmitter(ParticleSystem system, int budget, float length, float angle) 
            : base(system, budget)
        {
            // Assigned directly, so a length below 1 is kept here. The snapshot's Length setter
            // still raises it to 1 before any particle is placed.
            _length = length;
            _angle = angle;
            // UnitY is perpendicular to the unrotated line, which runs along X.
            _normal = Vector2.UnitY;
        }

        // Rotates the emitter by the specified amount.
        // <param name="angle">The angle (in radians).</param>
        public void Rotate(float angle) { _angle += angle; }

        // Sets the position (and orientation) of the specified particle.
        // <param name="snap">The snapshot of the emitter at the point in time that the particle was emitted.</param>
        // <param name="position">A reference to the position of the particle to set.</param>
        // <param name="orientation">A reference to the orientation of the particle to set.</param>
        protected override void GetParticlePositionAndOrientation(
            Snapshot snap, ref Vector2 position, ref Vector2 orientation)
        {
            // This cast relies on snap having come from GenerateSnapshot below.
            var lineSnap = (LineSnapshot)snap;

            // Randomly select a point on the line emitter.
            position.X = (float)Rnd.NextDouble() * lineSnap.Length - (lineSnap.Length / 2f);

            // Rotate the position and initial normal.
            var matrix = Matrix.CreateRotationZ(lineSnap.Angle);
            // The point starts on the X axis, so rotating it lays the line along Angle. With L =
            // 100, X falls in [-50, 50) before the turn.
            Vector2.Transform(ref position, ref matrix, out position);
            // The orientation gets the same rotation, so it keeps its angle to the line.
            Vector2.Transform(ref lineSnap.Normal, ref matrix, out orientation);
        }

        // Generates the emitter snapshot to be recorded in the system.
        // <returns>An emitter snapshot instance.</returns>
        protected override Snapshot GenerateSnapshot() { return new LineSnapshot(); }

        // Takes a snapshot of the emitter's shape-specific properties.
        // <param name="snap">An emitter snapshot instance.</param>
        protected override void TakeSnapshot(ref Snapshot snap)
        {
            base.TakeSnapshot(ref snap);
            // The cast relies on snap having come from GenerateSnapshot.
            var lineSnap = (LineSnapshot)snap;
            lineSnap.Length = _length;
            lineSnap.Angle = _angle;
            lineSnap.Normal = _normal;
        }

        // Represents a snapshot of line emitter properties.
        private class LineSnapshot : Snapshot
        {
            private float _length;										// The length of the emitter.
            private float _angle;										// The angle of the emitter.
            /// <summary>
            /// This is a field rather than a property so it can be passed by ref to
            /// Vector2.Transform.
            /// </summary>
            public Vector2 Normal;										// The initial emission orientation.

            // Gets or sets the length of the emitter at the point in time of the snapshot.
            public float Length { get { return _length; } set { _length = Math.Max(value, 1f); } }

            // Gets or sets the angle of the emitter at the point in time of the snapshot.
            public float Angle
            {
                get { return _angle; }
                // The value is wrapped into [0, 2π). For example, -0.5 is stored as about 5.78, and 7
                // as about 0.72.
                set { _angle = (value % MathHelper.TwoPi + MathHelper.TwoPi) % MathHelper.TwoPi; }
            }
        }
    }
}
