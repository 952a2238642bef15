/*
 * Keeps particles inside the window's client area as measured at construction. A particle past an
 * edge is moved back onto it, and its momentum on that axis is reversed and scaled by the bounce
 * factor.
 */
using Microsoft.Xna.Framework;

namespace MercuryParticleEngine.Modifiers
{
    public sealed class WindowConstraintModifier : MercuryParticleEngine.Modifier
    {
        private float _bounce;
        private Rectangle _rect;

        /// <summary>
        /// This setter clamps to 0..1; the constructor stores its argument as given.
        /// </summary>
        public float Bounce
        {
            get { return _bounce; }
            set { _bounce = MathHelper.Clamp(value, 0, 1); }
        }

        public WindowConstraintModifier(GameWindow window, float bounce)
        {
            _rect = new Rectangle(0, 0, window.ClientBounds.Width, window.ClientBounds.Height);
            _bounce = bounce;
        }

        /// <summary>
        /// With bounce 0.5, a particle at X -3 with momentum X -4 ends at X 0 with momentum 2;
        /// bounce 0 stops it at the edge.
        /// </summary>
        public override void ProcessActiveParticle(GameTime time, Particle particle)
        {
            if (particle.Position.X < _rect.Left)
            {
                particle.Position.X = _rect.Left;
                particle.Momentum.X *= (-1 * _bounce);
            }
            else if (particle.Position.X > _rect.Right)
            {
                particle.Position.X = _rect.Right;
                particle.Momentum.X *= (-1 * _bounce);
            }

            if (particle.Position.Y < _rect.Top)
            {
                particle.Position.Y = _rect.Top;
                particle.Momentum.Y *= (-1 * _bounce);
            }
            else if (particle.Position.Y > _rect.Bottom)
            {
                particle.Position.Y = _rect.Bottom;
                particle.Momentum.Y *= (-1 * _bounce);
            }
        }
    }
}
