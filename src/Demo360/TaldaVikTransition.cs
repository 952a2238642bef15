/*
 * Provides a timed transition base class and a noise transition that distorts the outgoing scene.
 * CTransition adds elapsed time toward a run time and reports completion from Update.
 * CNoiseTransition ignores that run time and ends on its own fade timer. Its Start resets state
 * and creates the vertex declaration that Stop disposes, so Start must come before Stop. Update
 * advances the timers and fires random fuzz kicks from a table of trigger times. Render redraws
 * the old scene's texture one screen row at a time, with wave and random horizontal offsets, a
 * vertical shift and random row colours.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Demo360
{
    ///
    /// Transition object, which all transitions inherit from
    ///
    public class CTransition
    {
        /// <summary>
        /// Each transition gets its own content manager on the framework's services.
        /// </summary>
        protected ContentManager m_ContentManager;
        protected float m_fRunTime;
        protected float m_fCurrentTime;
        ///
        /// Constructor
        ///
        public CTransition(float run_time)
        {
            m_fRunTime = run_time;
            m_ContentManager = new ContentManager(CFramework.Instance.Services);
        }
        ///
        /// Start the transition
        ///
        public virtual void Start()
        {
            // Resets the elapsed time, so the same transition can run again.
            m_fCurrentTime = 0.0f;
        }
        ///
        /// Stop the transition
        ///
        public virtual void Stop()
        {

        }
        ///
        /// Update the transition
        ///
        ///
        /// The transition run time in seconds
        /// is true when the transition has completed
        public virtual bool Update(float time)
        {
            // Returns true on the update where the accumulated time first reaches the run time,
            // and on every later update; with a run time of 0, the first call already returns
            // true.
            m_fCurrentTime += time;
            if (m_fCurrentTime >= m_fRunTime)
            {
                return true;
            }
            return false;
        }
        ///
        /// Render the transition
        ///
        /// 
        /// The scene rendered before the transition occurred
        /// Set this to NULL if there wasn't a previous scene i.e. the transition was rendered before any scenes
        /// 
        /// 
        /// The scene rendered after the transition occurred
        public virtual void Render(RenderTarget2D old_scene, RenderTarget2D new_scene)
        {
        }
        ///
        /// Calculate the time as a fraction of the total run time
        ///
        public float GetTimeAsFraction()
        {
            // For example, 1.5 s into a 3 s run gives 0.5. Float division by a zero run time,
            // which CNoiseTransition passes, gives infinity, or NaN before any time has passed,
            // rather than an exception.
            return m_fCurrentTime / m_fRunTime;
        }
    }
    ///
    /// Noise transition
    ///
    public class CNoiseTransition : CTransition
    {
        #region Member Variables
        Effect m_Effect;
        VertexDeclaration m_VertDecl;
        /// <summary>
        /// Four vertices reused for every one-pixel row that Render draws.
        /// </summary>
        VertexPosColorTex[] m_Verts;
        /// <summary>
        /// m_fFuzzStrength scales the random colour and jitter. m_fWantedFuzzStrength is its target
        /// and also scales the wave offset and the vertical shift.
        /// </summary>
        float m_fFuzzStrength = 0.0f;
        float m_fWantedFuzzStrength = 0.0f;
        /// <summary>
        /// Starts at -128 and rises by 128 per second; the transition ends once it passes 255,
        /// about (255 + 128) / 128 ≈ 3 s after Start.
        /// </summary>
        float m_fFadeTimer;
        /// <summary>
        /// Advances by 1.5 per second and is compared with m_fFuzzTriggers; it stays at -1 until
        /// Start resets it.
        /// </summary>
        float m_fStartTime = -1.0f;
        /// <summary>
        /// Index of the entry in m_fFuzzTriggers that the next kick waits for.
        /// </summary>
        int m_FuzzTrigger = 0;
        float[] m_fFuzzTriggers;

        #endregion
        #region Constructor/Destructor
        ///
        /// Constructor
        /// 
        public CNoiseTransition()
            : base(0.0f)
        {
            // Load effect
            m_Effect = m_ContentManager.Load<Effect>("Media\\Shaders\\2d");
            // Set orthogonal matrix
             m_Effect.Parameters["g_OrthogonalMatrix"].SetValue(
               Matrix.CreateOrthographicOffCenter(
            0, CFramework.ScreenWidth,
            CFramework.ScreenHeight, 0,
            0, 1000));
        }
        ///
        /// Destructor
        /// 
        ~CNoiseTransition()
        {
            // Release effect
            m_Effect.Dispose();
            m_Effect = null;
        }
        #endregion
        #region CTransition Overrides
        ///
        /// Start the transition
        ///
        public override void Start()
        {
            // Resets m_fCurrentTime; the base run time of 0 plays no part in ending this
            // transition.
            base.Start();
            // Create vertex decl
            m_VertDecl = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosColorTex.VertexElements);
            // Create verts
            m_Verts = new VertexPosColorTex[4];
            // Initial data
            m_fFadeTimer = -128.0f;
            m_fFuzzStrength = 0.0f;
            m_fWantedFuzzStrength = 0.0f;
            m_fStartTime = 0.0f;
            m_FuzzTrigger = 0;
            // Kick times in ascending order, in m_fStartTime units. In the roughly 3 s run
            // m_fStartTime reaches only about 4.5, so the large final entry is never passed and
            // the index stays inside the array.
            m_fFuzzTriggers = new float[] {
                0.499998f, 0.5166646f, 0.5333312f, 1.816659f, 1.833326f, 1.849993f, 1.866659f, 1.966659f, 1.983325f, 1.999992f, 3.149987f, 3.166654f, 3.183321f, 3.199987f, 3.216654f, 4.483315f, 4.499982f, 4.516649f, 4.533315f, 5.233313f, 5.249979f, 5.266646f, 5.616644f, 5.633311f, 5.649978f, 5.666644f, 5.683311f, 5.799977f, 5.816644f, 5.83331f, 6.266642f, 6.283309f, 6.299975f, 6.316641f, 6.333308f, 6.349975f, 6.449974f, 6.466641f, 6.483307f, 6.499974f, 6.516641f, 6.533307f, 6.549974f, 7.066638f, 7.083305f, 7.099972f, 7.116638f, 7.133305f, 7.149971f, 7.166638f, 7.183305f, 7.616636f, 7.633303f, 7.649969f, 7.666636f, 7.683303f, 7.699969f, 8.199967f, 8.216634f, 8.2333f, 8.249967f, 8.266634f, 8.999964f, 9.016631f, 9.033298f, 9.049964f, 9.06663f, 100000.0f
            };
        }
        ///
        /// Stop the transition
        ///
        public override void Stop()
        {
            // m_VertDecl exists only after Start.
            base.Stop();
            m_VertDecl.Dispose();
        }
        ///
        /// Update the transition
        ///
        ///
        /// The transition run time in seconds
        /// is true when the transition has completed
        public override bool Update(float time)
        {
            // The base result is ignored; the fade timer below decides completion.
            base.Update(time);
            m_fStartTime += 1.5f * time;
            m_fFadeTimer += 128.0f * time;
            if (m_fFadeTimer > 255)
            {
                return true;
            }
            // Passes the strength with its target, and then the target with zero, to
            // CMath.BlendTwoVariables before the trigger check, so a new kick reaches the strength
            // only on the next update.
            m_fFuzzStrength = CMath.BlendTwoVariables(m_fFuzzStrength, m_fWantedFuzzStrength, 1.8f, time);
            m_fWantedFuzzStrength = CMath.BlendTwoVariables(m_fWantedFuzzStrength, 0.0f, 3.0f, time);

            // At most one trigger fires per update, even when a long frame passes several entries.
            if (m_fStartTime > m_fFuzzTriggers[m_FuzzTrigger])
            {
                ++m_FuzzTrigger;
                // Kicks grow as the fade proceeds: at m_fFadeTimer = 128 a kick lies between 0.5 +
                // 0 + 0.5 ≈ 1.0 and about 1.5. The lowest bit of a random number picks the sign.
                m_fWantedFuzzStrength = 0.5f + (float)CFramework.Random.NextDouble() * 0.5f + m_fFadeTimer / 255.0f;
                if ((CFramework.Random.Next() & 1) == 0)
                {
                    m_fWantedFuzzStrength = -m_fWantedFuzzStrength;
                }
            }

            return false;
        }
        ///
        /// Render the transition
        ///
        /// 
        /// The scene rendered before the transition occurred
        /// Set this to NULL if there wasn't a previous scene i.e. the transition was rendered before any scenes
        /// 
        /// 
        /// The scene rendered after the transition occurred
        public override void Render(RenderTarget2D old_scene, RenderTarget2D new_scene)
        {
            base.Render(old_scene, new_scene);

            // Setup common states
            CFramework.GraphicsDevice.VertexDeclaration = m_VertDecl;
            CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
            CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            m_Effect.CurrentTechnique = m_Effect.Techniques["PosColTex2D"];
            // Samples only old_scene and calls GetTexture on it unconditionally, so this override
            // needs a non-null old_scene; new_scene is not read.
            m_Effect.Parameters["g_Texture"].SetValue(old_scene.GetTexture());
            // Start effect
            m_Effect.Begin();
            // Loop all passes
            foreach (EffectPass pass in m_Effect.CurrentTechnique.Passes)
            {
                // Start pass
                pass.Begin();
                // Draw sprite
                float screenWidth = (float)CFramework.ScreenWidth;
                float screenHeight = (float)CFramework.ScreenHeight;
                float recipWidth = 1.0f / screenWidth;
                float recipHeight = 1.0f / screenHeight;
                // The starting v shifts the whole image vertically by -64 times the target
                // strength in pixels; for example, a target of 1 on a 720-row screen starts v at
                // -64/720.
                float dirR = -64.0f * m_fWantedFuzzStrength;
                Color col = Color.White;
                Vector2 tex = new Vector2 (0.0f, dirR * recipHeight);
                Vector3 position = new Vector3(0.0f, 0.0f, 0.0f);
                // Draws one quad, one pixel tall and full screen width, per screen row. The
                // orthographic matrix set in the constructor maps x and y directly to pixels, with
                // y pointing down.
                for (float y = 0; y < CFramework.ScreenHeight; ++y)
                {
                    // A new random colour is drawn only on even rows, so each pair of rows shares
                    // a tint. Each channel is 255 minus (random % 128) times |strength|; for
                    // example, 100 at strength 0.5 gives 205.
                    if (((int)y & 1) == 0)
                    {
                        col = new Color((byte)(255 - CFramework.Random.Next() % 128 * Math.Abs(m_fFuzzStrength)), (byte)(255 - CFramework.Random.Next() % 128 * Math.Abs(m_fFuzzStrength)), (byte)(255 - CFramework.Random.Next() % 128 * Math.Abs(m_fFuzzStrength)), 255);       
                    }
                    // The pixel offset is a sine whose angle is y*y/360 degrees, scaled by the
                    // target strength, plus random jitter up to 128 times the strength. Dividing
                    // by the width turns it into a u offset.
                    float r = 256.0f * (float)Math.Sin(MathHelper.ToRadians(y * (y / 360.0f)));
                    r *= m_fWantedFuzzStrength;
                    r += 128.0f * (float)CFramework.Random.NextDouble() * m_fFuzzStrength;
                    r *= recipWidth; 
                    // Vertex order is lower-left, upper-left, lower-right, upper-right, so the
                    // two-triangle strip covers the row, and v spans one texel row, 1/height.
                    m_Verts[0].Position = position + new Vector3(0.0f, 1.0f, 0.0f);
                    m_Verts[0].Tex = tex + new Vector2(r, recipHeight);
                    m_Verts[0].Color = col;
                    m_Verts[1].Position = position + new Vector3(0.0f, 0.0f, 0.0f);
                    m_Verts[1].Tex = tex + new Vector2(r, 0.0f);
                    m_Verts[1].Color = col;
                    m_Verts[2].Position = position + new Vector3(CFramework.ScreenWidth, 1.0f, 0.0f);
                    m_Verts[2].Tex = tex + new Vector2(1.0f + r, recipHeight);
                    m_Verts[2].Color = col;
                    m_Verts[3].Position = position + new Vector3(CFramework.ScreenWidth, 0.0f, 0.0f);
                    m_Verts[3].Tex = tex + new Vector2(1.0f + r, 0.0f);
                    m_Verts[3].Color = col;
                    CFramework.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_Verts, 0, 2);
                    // Position and v advance together by one row, so each row samples its own
                    // texel line plus the shifts.
                    ++position.Y;
                    tex.Y += recipHeight;
                }
                // Finish pass
                pass.End();
            }
            // Finish effect
            m_Effect.End();
        }
        #endregion
    }
}
