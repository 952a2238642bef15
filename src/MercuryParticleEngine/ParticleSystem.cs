using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using DataDrivenGameFW;
using Demo360;
using MercuryParticleEngine.Emitters;

namespace MercuryParticleEngine
{
    /// <summary>
    /// Holds the emitters that were created with it, updates them and draws their active
    /// particles as sprites. It is a component so that C2DGame can add it to its objects; the
    /// owner calls Update, Draw and Dispose.
    /// </summary>
    public class ParticleSystem : NamedDrawableGameComponent
    {
        private List<Emitter> _emitters = new List<Emitter>();
        private ContentManager _content;
        private SpriteBatch _spriteBatch;
        private Texture2D _texture;                                 // Drawn centred for every particle.

        internal void Add(Emitter emitter)
        {
            _emitters.Add(emitter);
        }

        public override void Update(GameTime gameTime)
        {
            foreach (Emitter emitter in _emitters)
            {
                emitter.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws every active particle at its position with its colour times its opacity, its
        /// rotation and its scale, in its own sprite batch.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Created on first use, as not every owner loads graphics content into the system.
            if (_spriteBatch == null)
            {
                _content = new ContentManager(CFramework.Instance.Services);
                _texture = _content.Load<Texture2D>("Media\\Textures\\dot_ball");
                _spriteBatch = new SpriteBatch(CFramework.GraphicsDevice);
            }
            Vector2 origin = new Vector2(_texture.Width / 2f, _texture.Height / 2f);

            _spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            foreach (Emitter emitter in _emitters)
            {
                for (LinkedListNode<Particle> node = emitter.FirstActiveParticle; node != null; node = node.Next)
                {
                    Particle particle = node.Value;
                    Color color = new Color(particle.Color.X, particle.Color.Y, particle.Color.Z, particle.Color.W * particle.Opacity);
                    _spriteBatch.Draw(_texture, particle.Position, null, color, particle.Rotation, origin, particle.Scale, SpriteEffects.None, 0f);
                }
            }
            _spriteBatch.End();
        }

        /// <summary>
        /// Stops every emitter and the timers that trigger them, so late triggers do nothing, and
        /// frees the sprite batch and texture.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (Emitter emitter in _emitters)
            {
                emitter.Stop();
            }
            if (_spriteBatch != null)
            {
                _spriteBatch.Dispose();
                _content.Unload();
            }
            base.Dispose(disposing);
        }
    }
}
