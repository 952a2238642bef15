/*
 * Shows a demo particle display over a blurred black background, with a gradient band between the
 * overlay bars. Start creates a nested particle component and sets draw orders so that the scene
 * sits below the overlay and the particles above it. Stop disposes that component. The component
 * builds one particle system fed by several emitters, then advances and draws that system each
 * frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MercuryParticleEngine;
using Emitters = MercuryParticleEngine.Emitters;
using Modifiers = MercuryParticleEngine.Modifiers;
using Controllers = MercuryParticleEngine.Controllers;
using Demo360;

public class CDummyParticlesScene : CScene
{
    private CParticlesComponent m_Particles;

    public override void Start()
    {
        base.Start();
        CFramework.Overlay.Visible = true;
        m_Particles = new CParticlesComponent();
        if (CFramework.Overlay != null)
        {
            // The scene goes one step beneath the overlay and the particles one step above it, so
            // the particles are drawn over the overlay bars.
            DrawOrder = CFramework.Overlay.DrawOrder - 1;
            m_Particles.DrawOrder = CFramework.Overlay.DrawOrder + 1;
        }
    }

    public override void Stop()
    {
        base.Stop();
        // Start must have run first, since m_Particles is used here without a null check and is
        // cleared afterwards.
        m_Particles.Dispose();
        m_Particles = null;
    }

    public override void Render()
    {
        CFramework.Overlay.Visible = true;
        // The black clear happens inside the colour stage, so the blur passes below work on that
        // target rather than on the back buffer.
        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
        CFramework.PostProcess.EndRenderStage();
        CFramework.PostProcess.Begin();
        // The blur width is set after Begin and before the vertical and horizontal passes that use
        // it.
        CFramework.PostProcess.BlurAmount = 2.0f;
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
        CFramework.PostProcess.End();
        Color edge_col = new Color(0, 0, 0, 255);
        Color tint_col = new Color(197, 246, 100, 200);
        // The band starts below the top bar and is ScreenHeight minus two bar heights tall. Its
        // four corner colours alternate between opaque black and a green tint at alpha 200.
        CGfxHelper.DrawQuad(new Vector2(0.0f, COverlay.BAR_HEIGHT), new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight - 2.0f * COverlay.BAR_HEIGHT), edge_col, tint_col, edge_col, tint_col);
        base.Render();
    }

    public override void Update(float time)
    {
        base.Update(time);
    }

    // This component shows off the ParticleSystem
    private class CParticlesComponent : CObject
    {
        /// <summary>
        /// Holds every particle. Each emitter below is built on this one system, so a single Update
        /// and Draw drive them all.
        /// </summary>
        private ParticleSystem _system;
        private Emitters.LineEmitter _snow;
        private Emitters.LineEmitter _scroller;
        private Emitters.LineEmitter _scroller2;
        private Emitters.CircleEmitter _sunburst;
        private Emitters.SprayEmitter _fireworks;
        private Emitters.Emitter _trail;
        private Emitters.Emitter _explosion;

        /// <summary>
        /// Each emitter is created against the shared system with a particle budget, given its
        /// position and particle properties, and then has modifiers and a controller attached.
        /// </summary>
        public CParticlesComponent()
        {
            //The ParticleSystem is where all the particles are stored.
            _system = new ParticleSystem();
            //Emitters add particles to the system

            // RADIAL
            _sunburst = new Emitters.CircleEmitter(_system, 1000, 60f, true);
            _sunburst.Position = new Vector2(800, 350);
            _sunburst.ParticleLifespan = 4000;
            _sunburst.ParticleSpeed = 50f;
            _sunburst.ParticleSpeedRange = 50f;
            _sunburst.ParticleColor = Color.Azure;
            _sunburst.ParticleScale = 0.25f;

            _sunburst.ApplyModifier(new Modifiers.SineForceModifier(4f, 40f, Vector2.One));

            _sunburst.ApplyModifier(new Modifiers.RandomScaleModifier(0.2f, 0.8f));

            _sunburst.ApplyController(new Controllers.TimedTriggerController(10));

            //Fade out
            _sunburst.ApplyModifier(new Modifiers.OpacityModifier(1f, 0f));

            // Snowing
            _snow = new Emitters.LineEmitter(_system, 1000, 1000f, 0f);

            _snow.Position = new Vector2(500f, 150f);
            _snow.ParticleLifespan = 10000;
            _snow.ParticleSpeed = 50f;
            _snow.ParticleSpeedRange = 50f;
            _snow.ParticleColor = Color.Azure;
            _snow.ParticleScale = 0.25f;

            _snow.ApplyModifier(new Modifiers.SineForceModifier(10f, 20f, Vector2.UnitX));

            _snow.ApplyModifier(new Modifiers.RandomScaleModifier(0.05f, 0.2f));

            _snow.ApplyController(new Controllers.TimedTriggerController(10));

            //Fade out
            _snow.ApplyModifier(new Modifiers.OpacityModifier(1f, 0f));

            // RIBBONS
            _scroller = new Emitters.LineEmitter(_system, 800, 50f, 90f);
            _scroller.Position = new Vector2(1000f, 500f);
            // The two ribbon emitters face opposite ways: this one at x 1000 has its Normal along
            // -X, and the second at x 0 has its Normal along +X.
            _scroller.Normal = -Vector2.UnitX;
            _scroller.ParticleLifespan = 10000;
            _scroller.ParticleSpeed = 100f;
            _scroller.ParticleSpeedRange = 1f;

            _scroller.ApplyModifier(new Modifiers.ColorModifier(Color.DarkBlue, Color.PowderBlue, 0.5f, Color.Crimson));

            _scroller.ApplyModifier(new Modifiers.SineForceModifier(10f, 300f, Vector2.UnitY));

            _scroller.ApplyModifier(new Modifiers.RandomScaleModifier(0.05f, 0.6f));

            _scroller.ApplyController(new Controllers.TimedTriggerController(10));

            // The ribbons run their opacity modifier from 0.3 up to 1, the reverse of the 1 to 0
            // fade used by the sunburst and the snow.
            _scroller.ApplyModifier(new Modifiers.OpacityModifier(0.3f, 1f));

            // RIBBONS
            _scroller2 = new Emitters.LineEmitter(_system, 400, 50f, 90f);
            _scroller2.Position = new Vector2(0f, 530f);
            _scroller2.Normal = Vector2.UnitX;
            _scroller2.ParticleLifespan = 7000;
            _scroller2.ParticleSpeed = 150f;
            _scroller2.ParticleSpeedRange = 20f;

            _scroller2.ApplyModifier(new Modifiers.ColorModifier(Color.Crimson, Color.PowderBlue, 0.4f, Color.DarkBlue));

            _scroller2.ApplyModifier(new Modifiers.SineForceModifier(5f, 50f, Vector2.UnitY));

            _scroller2.ApplyModifier(new Modifiers.RandomScaleModifier(0.05f, 0.3f));

            _scroller2.ApplyController(new Controllers.TimedTriggerController(20));

            _scroller2.ApplyModifier(new Modifiers.OpacityModifier(0.3f, 1f));

            // SPRAY
            _fireworks = new Emitters.SprayEmitter(_system, 500, MathHelper.Pi, MathHelper.PiOver4);
            _fireworks.Position = new Vector2(300f, 600f);
            _fireworks.ParticleSpeed = 500f;
            _fireworks.ParticleSpeedRange = 100f;
            _fireworks.ParticleColor = Color.BurlyWood;
            _fireworks.ParticleLifespan = 2000;
            _fireworks.ParticleScale = 0.5f;
            _fireworks.ParticleOpacity = 0.25f;

            _fireworks.ApplyModifier(new Modifiers.GravityModifier(0f, 350f));

            _fireworks.ApplyController(new Controllers.TimedTriggerController(20));

            //Trail, follows the firework
            _trail = new Emitters.Emitter(_system, 5000);
            _trail.ParticleLifespan = 250;
            _trail.ParticleSpeed = 25f;

            _trail.ApplyModifier(new Modifiers.ColorModifier(Color.Goldenrod, Color.Honeydew));

            _trail.ApplyModifier(new Modifiers.ScaleModifier(0.2f, 0));

            _trail.ApplyController(new Controllers.TrailController(_fireworks, 10));

            #region Explosions

            // EXPLOSION!
            _explosion = new Emitters.Emitter(_system, 5000);
            _explosion.DischargeQuantity = 250;
            _explosion.ParticleScale = 0.5f;
            _explosion.ParticleSpeed = 155f;
            _explosion.ParticleSpeedRange = 300f;

            _explosion.ApplyModifier(new Modifiers.ColorModifier(Color.PowderBlue, Color.Red));
            _explosion.ApplyModifier(new Modifiers.OpacityModifier(1f, 0));
            _explosion.ApplyModifier(new Modifiers.AtmosphereModifier(0.2f));

            _explosion.ApplyController(new Controllers.ExplosionController(_fireworks));
            #endregion
        }

        public override void Update(GameTime time)
        {
            // The particle system is advanced before the base update runs.
            _system.Update(time);
            base.Update(time);
        }

        public override void Draw(GameTime gameTime)
        {
            _system.Draw(gameTime);
            base.Draw(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the shared particle system that every emitter writes into, then lets the
            // base class finish disposal.
            _system.Dispose();
            base.Dispose(disposing);
        }
    }
}
