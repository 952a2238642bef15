/*
 * Draws the on-screen overlay for the demo: solid bands with shaded edges at the top and bottom, a
 * tiled progress bar near the bottom, a music panel that slides in when the track changes, and a
 * typewriter reveal of the current scene name with a rubber cube trailing the cursor. Update
 * advances the time-driven state, which covers the panel position, the letters revealed, the cube
 * opacity and the fade trigger. Draw consumes that state and also steps each letter's alpha
 * itself. Draw detects a scene change by comparing the scene manager's name with the cached one,
 * and resets the typewriter state that Update then drives forward.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Demo360;

public class COverlay : CObject
{
    /// <summary>
    /// Public static tuning values shared by every overlay. WRITER_SPEED is in letter sub-steps per
    /// time unit, and 16 sub-steps make one letter (see Update).
    /// </summary>
    public static float WRITER_SPEED = 128.0f;
    public static float BAR_SIZE = 50.0f;
    public static float BAR_HEIGHT = 175.0f;
    public static float PROGRESS_OFFSET = 25.0f;
    public static float PROGRESS_BAR_OFFSET = 8.0f;
    public static float MUSIC_OFFSET = -10.0f;

    /// <summary>
    /// Per-letter opacity for the scene name, from 0 to 255, stepped by 5 on each Draw call, so a
    /// letter goes from hidden to opaque in 51 draws.
    /// </summary>
    int[] alpha = new int[255];

    Texture2D m_BarTexture;
    Texture2D m_MusicBackTexture;
    CRubberGlenzCube m_RubberCube;

    /// <summary>
    /// Number of characters of m_LongSceneName shown so far; Update raises it from n_letter and
    /// Draw prints that many.
    /// </summary>
    private int NUMLETTERS;
    float m_fCubeAlpha;

    private string text = "CONGRATULATIONS GALMEVAN FOR FIRST PLACE AT BP2007   ";

    /// <summary>
    /// Typewriter state: m_fLetter accumulates sub-steps, n_letter is its integer part, and fade is
    /// set once delay passes 250 Update calls after the last letter.
    /// </summary>
    bool fade;
    float m_fLetter;
    int n_letter;
    int delay;

    /// <summary>
    /// The panel position runs from 0 (off the left edge) to 1 (fully shown) and eases toward the
    /// wanted value; the display time counts how long the panel has stayed open.
    /// </summary>
    float m_fMusicDisplayTime;
    float m_fMusicMenuPos;
    float m_fWantedMusicMenuPos;

    string m_SceneName;
    string m_LongSceneName;
    string m_MusicTrackName;

    public static Texture2D m_fontTex;

    private SpriteBatch Letters;

    public COverlay()
    {
        DrawOrder = 100;
        m_BarTexture = CGfxHelper.ContentManager.Load<Texture2D>(@"media\textures\overlay\bar");
        m_MusicBackTexture = CGfxHelper.ContentManager.Load<Texture2D>(@"media\textures\overlay\music_back");
        m_RubberCube = new CRubberGlenzCube(64);
        Letters = new SpriteBatch(CFramework.GraphicsDevice);
        m_fontTex = CGfxHelper.ContentManager.Load<Texture2D>(@"Media\Textures\Fonts\small_font");

        for (int i = 0; i < 100; i++)
        {
            alpha[i] = 0;
        }
        NUMLETTERS = 0;

        m_SceneName = "";
        m_LongSceneName = "";

        m_MusicTrackName = "";
        m_fMusicMenuPos = 0;
        m_fWantedMusicMenuPos = 0;
    }
    public override void Draw(GameTime time)
    {
        base.Draw(time);

        CFramework.GraphicsDevice.RenderState.AlphaTestEnable = false;
        CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        CFramework.GraphicsDevice.RenderState.DepthBufferEnable = false;

        CFramework.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        CFramework.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        // bar alpha
        Color barColor = new Color(255, 255, 255, 255);
        Color midColor = new Color(0, 0, 0, 64);
        Color empColor = new Color(0, 0, 0, 0);
        // bar
        float barWidth = CFramework.ScreenWidth;
        float screenHeight = CFramework.ScreenHeight;

        // The bar sits PROGRESS_OFFSET above the bottom edge: with a 720-pixel screen and a
        // 20-pixel texture, its top is at 720 - 25 - 20 = 675.
        Vector2 barPos = new Vector2(0, screenHeight - PROGRESS_OFFSET - m_BarTexture.Height);

        // Solid bands of BAR_HEIGHT at the top and bottom, each edged by a BAR_SIZE strip whose
        // corners alternate between 64-alpha black and transparent; the lower strip swaps the
        // colors so the shading mirrors.
        CGfxHelper.DrawQuad(new Vector2(0, 0), new Vector2(barWidth, BAR_HEIGHT), barColor);
        CGfxHelper.DrawQuad(new Vector2(0, BAR_HEIGHT), new Vector2(barWidth, BAR_SIZE), midColor, empColor, midColor, empColor);
        CGfxHelper.DrawQuad(new Vector2(0, screenHeight - BAR_HEIGHT - BAR_SIZE), new Vector2(barWidth, BAR_SIZE), empColor, midColor, empColor, midColor);
        CGfxHelper.DrawQuad(new Vector2(0, screenHeight - BAR_HEIGHT), new Vector2(barWidth, BAR_HEIGHT), barColor);
        // music menu
        Vector2 musicPos = barPos - new Vector2(m_MusicBackTexture.Width + 32, MUSIC_OFFSET + m_MusicBackTexture.Height);

        // The panel starts one panel width plus 32 left of the bar. Because MUSIC_OFFSET is
        // negative, it overlaps the bar top by 10 pixels. At position 0 its x is -(width + 32),
        // fully off-screen, and at 1 it is 0.
        musicPos.X += (m_MusicBackTexture.Width + 32) * m_fMusicMenuPos;

        CGfxHelper.DrawQuad(m_MusicBackTexture, musicPos,
            new Vector2(m_MusicBackTexture.Width, m_MusicBackTexture.Height),
            Color.White);
        // Text starts 64 pixels into the panel and is centred on the panel height; it reads the
        // framework's current track name, not the cached one.
        CGfxHelper.LargeFont.Print(musicPos + new Vector2(64,
            (((m_MusicBackTexture.Height) - CGfxHelper.LargeFont.Height) * 0.5f)),
            CFramework.MusicTrackName, Color.White);
        // bar back
        {
            float x = 0;
            // Tiles the bar texture across the screen; the last tile may run past the right edge.
            while (x < CFramework.ScreenWidth)
            {
                CGfxHelper.DrawQuad(m_BarTexture, barPos + new Vector2(x, 0),
                    new Vector2(m_BarTexture.Width, m_BarTexture.Height),
                    Color.White);
                x += m_BarTexture.Width;
            }
        }
        // bar progress
        {
            // Width is RunningTime / DemoTime of the screen width, so 30 of 120 fills a quarter;
            // the fill is half the texture height and sits PROGRESS_BAR_OFFSET below the bar top.
            CGfxHelper.DrawQuad(barPos + new Vector2(0, PROGRESS_BAR_OFFSET),
                    new Vector2((CSceneManager.RunningTime / CSceneManager.DemoTime) * CFramework.ScreenWidth,
                        m_BarTexture.Height * 0.5f),
                    new Color(75, 125, 66, 128));
        }
        // scene name
        {
            // An empty scene name leaves the previous name and its animation untouched.
            if (CFramework.SceneManager.SceneName.Length > 0)
            {
                if (CFramework.SceneManager.SceneName != m_SceneName)
                {
                    // New scene: clear the letter alphas and restart the typewriter, padding the
                    // name with seven spaces on each side so the reveal begins and ends on blank
                    // cells.
                    for (int i = 0; i < 100; i++)
                    {
                        alpha[i] = 0;
                    }
                    fade = false;
                    NUMLETTERS = 0;
                    n_letter = 0;
                    m_fLetter = 0;
                    delay = 0;
                    m_SceneName = CFramework.SceneManager.SceneName;
                    m_LongSceneName = "       " + m_SceneName + "       ";
                }
            }   
        }
        // Centred on the padded name's measured width, while letters are placed at fixed
        // SmallFont.Width steps, 50 pixels down.
        Vector2 SceneNamePos = new Vector2((CFramework.ScreenWidth - CGfxHelper.SmallFont.StringWidth(m_LongSceneName)) * 0.5f, 0);
        for (int i = 0; i < NUMLETTERS; i++)
        {
            string letter = Convert.ToString(m_LongSceneName[i]);
            CGfxHelper.SmallFont.Print(SceneNamePos + new Vector2(0.0f + (float)i * (CGfxHelper.SmallFont.Width), 50.0f), letter, new Color(255, 255, 255, (byte)alpha[i]));
            // Alpha steps happen per draw, so their speed follows the draw rate rather than
            // elapsed time.
            if (fade)
            {
                if (alpha[i] > 0)
                {
                    alpha[i] = alpha[i] - 5;
                }
            }
            else
            {
                if (alpha[i] < 255)
                {
                    alpha[i] = alpha[i] + 5;
                }
            }
        }
        // n_letter & 15 is the sub-step within the current letter, so the cube sits 16 down to 1
        // pixels before the end of the shown letters, with opacity from m_fCubeAlpha.
        m_RubberCube.Render(SceneNamePos + new Vector2((NUMLETTERS * (CGfxHelper.SmallFont.Width)) + ((n_letter & 15) - 16), 20.0f), 1.0f, new Color(255, 255, 255, (byte)(255 * m_fCubeAlpha)));
    }
    public override void Update(float time)
    {
        base.Update(time);
        
        // music menu
        if (CFramework.MusicTrackName != m_MusicTrackName)
        {
            // A new track name reopens the panel and restarts its display timer.
            m_fMusicDisplayTime = 0;
            m_MusicTrackName = CFramework.MusicTrackName;
            m_fWantedMusicMenuPos = 1.0f;
        }
        // Eases the panel toward its target at rate 2; once it is past 0.98 it counts time, and
        // when that time exceeds 4 it retracts.
        m_fMusicMenuPos = CMath.BlendTwoVariables(m_fMusicMenuPos, m_fWantedMusicMenuPos, 2.0f, time);
        if (m_fWantedMusicMenuPos == 1.0f && m_fMusicMenuPos > 0.98f)
        {
            m_fMusicDisplayTime += time;
            if (m_fMusicDisplayTime > 4)
            {
                m_fWantedMusicMenuPos = 0;
            }
        }

        // The music panel above runs even while hidden; the typewriter and the cube advance only
        // while Visible.
        if (Visible)
        {
            m_RubberCube.Update(time, 1.0f, 2.0f, 0);

            if (NUMLETTERS < m_LongSceneName.Length)
            {
                m_fLetter += WRITER_SPEED * time;
                n_letter = (int)m_fLetter;
                // 16 sub-steps per letter: at WRITER_SPEED 128 that is 8 letters a second, so 0.5
                // s gives 64 sub-steps and 4 letters. A long step stops at the last letter.
                NUMLETTERS = Math.Min(n_letter >> 4, m_LongSceneName.Length);

                // The cube fades in at 1 per time unit while letters are still appearing, and
                // fades out at the same rate afterwards.
                m_fCubeAlpha += 1.0f * time;
                if (m_fCubeAlpha > 1.0f) m_fCubeAlpha = 1.0f;
            }
            else
            {
                m_fCubeAlpha -= 1.0f * time;
                if (m_fCubeAlpha < 0.0f) m_fCubeAlpha = 0;

                // delay counts Update calls, not time: the 251st call after the last letter sets
                // fade, and Draw then steps each alpha down by 5.
                delay++;
                if (delay > 250)
                {
                    fade = true;
                }
            }
        }
    }
}
