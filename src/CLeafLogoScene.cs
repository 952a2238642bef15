/*
 * Plays an animated logo intro on a white background. Leaves spread and spin outward from the
 * centre, a subtitle fades in below, and a two-layer ball fades in behind a front ball that swells
 * and then settles. Start sets negative timers and alphas so the elements appear one after
 * another. Update advances these values, and Render draws each element only once its value has
 * turned positive.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

public class CLeafLogoScene : CScene
{
    private const float LOGO_Y_POS = 100.0f;
    private const float LEAF_X_OFFSET = 125.0f;

    private Vector2 m_ScreenCenter;
    private Texture2D m_BallTexture;
    private float m_fBallTimer;

    private Texture2D m_BallBackTexture;
    private Texture2D m_BallBackMaskTexture;
    private float m_fBallBackAlpha;

    private Texture2D m_LeafTexture;
    private float m_fLeafTimer;

    private Texture2D m_LogoTexture;
    private float m_fLogoAlpha;

    public override void Start()
    {
        base.Start();

        CFramework.Overlay.Visible = false;

        // set up the state
        m_fLogoAlpha = 0.0f;
        // Negative starting values act as delays. The ball back alpha climbs 128 per unit of
        // Update time, so it turns positive and shows after 0.5 units.
        m_fBallBackAlpha = -64.0f;
        m_fBallTimer = -2.3f;
        m_fLeafTimer = -0.5f;

        // offset -50 so the leaf logo doesn't overlap the standard logo in intro
        m_ScreenCenter = new Vector2(CFramework.ScreenWidth * 0.5f, CFramework.ScreenHeight * 0.5f - 50.0f);

        // load textures
        m_BallTexture = m_ContentManager.Load<Texture2D>("media\\textures\\intro\\360_ball");
        m_BallBackTexture = m_ContentManager.Load<Texture2D>("media\\textures\\intro\\360_ball_back");
        m_BallBackMaskTexture = m_ContentManager.Load<Texture2D>("media\\textures\\intro\\360_ball_back_mask");
        m_LeafTexture = m_ContentManager.Load<Texture2D>("media\\textures\\intro\\360_leaf");
        m_LogoTexture = m_ContentManager.Load<Texture2D>("media\\textures\\intro\\360_logo");

    }

    public override void Stop()
    {
        base.Stop();
    }

    public override void Render()
    {
        // clear the back buffer and depth buffer
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

       // Culling is off and blending is standard source-over, so the rotated leaves show and their
       // alpha fades them in.
       CFramework.GraphicsDevice.RenderState.CullMode = CullMode.None;
       CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
       CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
       CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;     
   
        // render leaf if its time has come
        if (m_fLeafTimer > 0.0f)
        {
            CGfxHelper.DrawQuad(m_LeafTexture,
                                new Vector2(m_ScreenCenter.X - LEAF_X_OFFSET * m_fLeafTimer, m_ScreenCenter.Y), 
                                new Vector2(m_LeafTexture.Width, m_LeafTexture.Height),
                                MathHelper.ToRadians(270.0f - m_fLeafTimer * 90.0f),
                                new Color(255,255,255,(byte)(255.0f * m_fLeafTimer)));

            CGfxHelper.DrawQuad(m_LeafTexture,
                                new Vector2(m_ScreenCenter.X + LEAF_X_OFFSET * m_fLeafTimer, m_ScreenCenter.Y), 
                                new Vector2(m_LeafTexture.Width, m_LeafTexture.Height),
                                MathHelper.ToRadians(90.0f - m_fLeafTimer * 90.0f),
                                new Color(255,255,255,(byte)(255.0f * m_fLeafTimer)));
        }

        // render subtitle if its time has come
        if (m_fLogoAlpha > 0.0f)
        {
            // Centred horizontally, and placed 100 px below the centre line.
            CGfxHelper.DrawQuad(m_LogoTexture,
                                new Vector2(m_ScreenCenter.X - m_LogoTexture.Width * 0.5f, m_ScreenCenter.Y + LOGO_Y_POS),
                                new Vector2(m_LogoTexture.Width, m_LogoTexture.Height), 
                                new Color(255, 255, 255, (byte)m_fLogoAlpha));
        }

        // render back part of ball
         CGfxHelper.DrawQuad(m_BallBackMaskTexture,
                            new Vector2(m_ScreenCenter.X - m_BallBackMaskTexture.Width * 0.5f, m_ScreenCenter.Y - m_BallBackMaskTexture.Height * 0.5f), 
                            new Vector2(m_BallBackTexture.Width, m_BallBackTexture.Height), 
                            Color.White);

        // The mask is drawn every frame, even before the ball back fades in; the back texture is
        // layered over it once its alpha turns positive.
        if (m_fBallBackAlpha > 0.0f)
        {
            CGfxHelper.DrawQuad(m_BallBackTexture,
                                new Vector2(m_ScreenCenter.X - m_BallBackTexture.Width * 0.5f, m_ScreenCenter.Y - m_BallBackTexture.Height * 0.5f),
                                new Vector2(m_BallBackTexture.Width, m_BallBackTexture.Height), 
                                new Color(255, 255, 255, (byte)m_fBallBackAlpha));
        }

        // render front part of ball
        if (m_fBallTimer > 0.0f)
        {
           // The scale traces one hump: 1 at timer 0, 2 at timer 0.5, and about 1 again at timer
           // 1, so the ball swells and settles. The position term keeps it centred while it grows.
           float scale = 1.0f + (float)System.Math.Sin(MathHelper.ToRadians(180.0f * m_fBallTimer));
           CGfxHelper.DrawQuad(m_BallTexture,
                                new Vector2(m_ScreenCenter.X - m_BallTexture.Width * 0.5f * scale, m_ScreenCenter.Y - m_BallTexture.Height * 0.5f * scale), 
                                new Vector2(m_BallTexture.Width * scale, m_BallTexture.Height * scale), 
                                new Color(255, 255, 255, 255));
        }

        base.Render();
    }

    public override void Update(float time)
    {
        // The logo alpha hits its 255 cap after about 2 units (255/128). The ball back, starting
        // at -64, hits the cap after about 2.5 units.
        m_fLogoAlpha = System.Math.Min(m_fLogoAlpha + 128.0f * time, 255.0f);
        m_fBallBackAlpha = System.Math.Min(m_fBallBackAlpha + 128.0f * time, 255.0f);
        // The Render poses assume both timers settle near 1, where the leaves reach their final
        // angles and the ball returns to scale 1.
        m_fLeafTimer = CMath.BlendTwoVariables(m_fLeafTimer, 1.0f, 1.2f, time);
        m_fBallTimer = CMath.BlendTwoVariables(m_fBallTimer, 1.0f, 2.0f, time);
        base.Update(time);
    }
}
