/*
 * Cross-fades two rendered scenes by drawing the new scene full screen, then blending the old
 * scene over it with an alpha that falls as the transition's time fraction rises.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

public class CCrossFadeTransition : CTransition
{
    public CCrossFadeTransition(float run_time)
        : base(run_time)
    {

    }

    public override void Render(RenderTarget2D old_scene, RenderTarget2D new_scene)
    {

        base.Render(old_scene, new_scene);


        // Alpha is 255 times the elapsed fraction, truncated: at a fraction of 0.25 it is 63, and
        // the old scene gets 192.
        byte alpha = (byte)(255 * GetTimeAsFraction());

        Color old_c = new Color(255, 255, 255, (byte)(255 - alpha));
        Color new_c = new Color(255, 255, 255, alpha);

        CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        // With blending off the new scene replaces the screen, and the old scene's quad is then
        // blended on top of it.
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;

        CGfxHelper.DrawQuad(new_scene.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), new_c);

        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;

        CGfxHelper.DrawQuad(old_scene.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), old_c);
    }
}
