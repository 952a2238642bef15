/*
 * Cross-fades from the old scene to the new one while blurring the old scene more and more as the
 * transition runs. The old scene is blurred through the post-process stage. The new scene is then
 * drawn with blending off, and the blurred copy is laid over it with opacity falling to zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;
using DataDrivenGameFW;

public class CBlurFadeTransition : CTransition
{
    public CBlurFadeTransition(float run_time)
        : base(run_time)
    {
    }

    public override void Render(RenderTarget2D old_scene, RenderTarget2D new_scene)
    {
        base.Render(old_scene, new_scene);
        // At half time the fraction 0.5 gives alpha 127, so the old scene is drawn at 128/255
        // opacity and the new colour carries 127.
        byte alpha = (byte)(255.0f * GetTimeAsFraction());
        Color old_c = new Color(255, 255, 255, (byte)(255 - alpha));
        Color new_c = new Color(255, 255, 255, alpha);
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        CGfxHelper.DrawQuad(old_scene.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);
        CFramework.PostProcess.EndRenderStage();
        // Blur width grows from 1 at the start to 17 at the end; at alpha 127 it is 1 + 127/255 *
        // 16, about 8.97.
        CFramework.PostProcess.BlurAmount = 1.0f + ((float)alpha / 255.0f) * 16.0f;
        CFramework.PostProcess.Begin();
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_H);
        CFramework.PostProcess.Render(CPostProcess.EFFECT.COLOR_GBLUR_V);
        CFramework.PostProcess.End();
        // Put back to 1 so the width set for this transition does not carry into later
        // post-process calls.
        CFramework.PostProcess.BlurAmount = 1.0f;
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        // Blending is off here, so the new scene overwrites the target outright and the blurred
        // old scene drawn next is what fades.
        CGfxHelper.DrawQuad(new_scene.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), new_c);
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CGfxHelper.DrawQuad(CFramework.PostProcess.ReadTarget.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), old_c);
    }
}
