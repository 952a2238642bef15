/*
 * Draws a full-screen logo over a white clear with CGfxHelper.Brightness taken from m_fFadeIn,
 * which Start sets to 1.0 and each Update blends toward 0.0, so the logo's brightness changes over
 * time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Demo360;

public class CLogoScene : CScene
{
    private Texture2D m_BackTexture;
    private float m_fFadeIn;

    public override void Start()
    {
        base.Start();

        m_fFadeIn = 1.0f;
        m_BackTexture = m_ContentManager.Load<Texture2D>("media\\textures\\intro\\main_logo");
    }

    public override void Stop()
    {
        base.Stop();
    }

    public override void Render()
    {
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(255, 255, 255, 255), 1.0f, 0);
        CGfxHelper.Brightness = m_fFadeIn;
        CGfxHelper.DrawQuad(m_BackTexture, Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), new Color(255,255,255,255));
        // Brightness goes back to 0.0 after the quad so the fade value applies only to this draw.
        CGfxHelper.Brightness = 0.0f;

        base.Render();
    }

    public override void Update(float time)
    {
        m_fFadeIn = CMath.BlendTwoVariables(m_fFadeIn, 0.0f, 0.6f, time);

        base.Update(time);
    }
}
