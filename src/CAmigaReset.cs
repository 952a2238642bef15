/*
 * Plays a timed full-screen sequence. The clear colour steps from black through greys, then the
 * screen turns white with a centred texture, then random-coloured horizontal bars appear behind
 * that texture, and finally the screen goes plain black. Update advances a phase counter and sets
 * the shared flags at fixed integer phases. Render reads those flags each frame to choose what to
 * clear and draw. Start has to run first because it creates the bar array, the camera and the
 * texture that both methods use.
 */
using System;
using Demo360;
using MercuryParticleEngine;
using MercuryParticleEngine.Modifiers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DataDrivenGameFW;


public class CAmigaReset : CScene
{
    /// <summary>
    /// Elapsed time scaled by 1.5, so its integer part steps up every two thirds of a second;
    /// Update switches on that integer.
    /// </summary>
    private float m_fPhase;
    private bool reset;
    private bool go_crunch;
    private bool go_oldskool;
    private Color reset_col;
    private const int BARCNT = 80;
    private const int BARHEIGHT = 10;
    /// <summary>
    /// One colour per bar. Start fills it with random RGB values and every Update refills it, so
    /// the bars change colour on each frame.
    /// </summary>
    private Color[] bars;

    CCamera m_Camera;

    private static Texture2D m_kickTex;

    public override void Start()
    {
        base.Start();
        CFramework.Overlay.Visible = false;
        m_fPhase = 0;
        reset = true;
        go_crunch = false;
        go_oldskool = false;
        reset_col = new Color(0, 0, 0, 255);
        bars = new Color[BARCNT];
        m_Camera = new CCamera();
        m_Camera.Focus = new Vector3(0, 0, 0);
        m_Camera.Position = new Vector3(0, 0, 5);
        m_Camera.Rotation = new Vector3(0, 0, 0);
        m_kickTex = m_ContentManager.Load<Texture2D>(@"Media\Textures\intro\kick13");

        for (int i = 0; i < BARCNT; i++)
            bars[i] = new Color((byte)(CFramework.Random.NextDouble() * 255.0), (byte)(CFramework.Random.NextDouble() * 255.0), (byte)(CFramework.Random.NextDouble() * 255.0));
    }

    public override void Stop()
    {
        base.Stop();
        // Restores the overlay hidden in Start and turns music sync back on.
        CFramework.Overlay.Visible = true;
        CFramework.SceneManager.MusicSync = true;
    }

    public override void Render()
    {
        CCamera.SetCurrentCamera(m_Camera);
    // go_oldskool is tested first, so once it is set it overrides reset and go_crunch, neither of
    // which is ever cleared.
    if (go_oldskool)
    {
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, 
                                        Color.Black, 1.0f,0);
    }
    else
    {
        if (reset)
        {
            CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, 
                                            reset_col, 1.0f,0);
        }
        else
        {
            CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, 
                                            Color.White, 1.0f,0);
            CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;
            CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            CFramework.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            CFramework.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            if (go_crunch == true)
            {
                for (int i = 0; i < BARCNT; i++)
                {
                    // Bar i covers y from 10*i to 10*i+10 across the full screen width, so the 80
                    // bars fill a band 800 pixels tall from the top.
                    CGfxHelper.DrawQuad(new Vector2(0.0f, BARHEIGHT*i), 
                            new Vector2((float)CFramework.ScreenWidth, BARHEIGHT),
                            bars[i]);
                }
            }
            // Drawn after the bars so it sits on top of them.
            CGfxHelper.DrawQuad(m_kickTex, new Vector2((CFramework.ScreenWidth/2) - m_kickTex.Width/2, (CFramework.ScreenHeight/2) - m_kickTex.Height/2), 
                new Vector2(280.0f, 280.0f), 
                Color.White);
        }
    }
        base.Render();
  }

    public override void Update(float time)
    {
        base.Update(time);
        m_fPhase += time * 1.5f;

        // Only the listed integers change state; any other phase leaves the flags as they were.
        // With the 1.5 scale, phase 1 (first grey) comes after about 0.67 s, phase 5 (white
        // screen) after 3.33 s, phase 9 (bars) after 6 s and phase 13 (black) after about 8.67 s.
        // Each change persists, so a frame long enough to skip a case only delays the next change.
        switch ((int)m_fPhase)
        {
            case 1:
                reset_col = new Color(80, 80, 80, 255);
                break;

            case 2:
                reset_col = new Color(128, 128, 128, 255);
                break;

            case 3:
                reset_col = new Color(192, 192, 192, 255);
                break;

            case 4:
                reset_col = new Color(228, 228, 228, 255);
                break;
            case 5:
                reset = false;
                break;
            case 9:
                go_crunch = true;
                break;
            case 13:
                go_oldskool = true;
                break;
        }

        for (int i = 0; i < BARCNT; i++)
            bars[i] = new Color((byte)(CFramework.Random.NextDouble() * 255.0), (byte)(CFramework.Random.NextDouble() * 255.0), (byte)(CFramework.Random.NextDouble() * 255.0));
    }
}
