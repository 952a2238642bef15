using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

/// <summary>
/// Post-process chain on render targets. A render stage draws the scene into OriginalTarget;
/// Begin starts a chain on it, each Render runs one full-screen pass into the other target of
/// the working size (ping-pong), and End draws the result into the target set at Begin.
/// </summary>
public class CPostProcess
{
    /// <summary>
    /// The passes; each is the effect technique of the same name. MAX_EFFECTS means no filter.
    /// </summary>
    public enum EFFECT
    {
        COLOR_RADIALBLUR,
        COLOR_MONOCHROME,
        COLOR_MONOCHROME_GREEN,
        COLOR_LED,
        COLOR_DOWN_FILTER4,
        COLOR_UP_FILTER4,
        COLOR_BRIGHT_PASS,
        COLOR_BLOOM_H,
        COLOR_BLOOM_V,
        COLOR_GBLUR_H,
        COLOR_GBLUR_V,
        COLOR_COMBINE,
        COLOR_COMBINE4,
        COLOR_EDGE_DETECT,
        CONVERT_TO_NORMALS,
        DOF_COMBINE,
        MAX_EFFECTS
    }

    public enum RenderStage
    {
        COLOR
    }

    /// <summary>
    /// Working sizes: full screen, a quarter and a sixteenth per dimension (two down filters).
    /// </summary>
    private const int NUM_LEVELS = 3;

    //--------------------------------------------------------------------------------------------------
    public CPostProcess()
    {
        m_Effect = CGfxHelper.ContentManager.Load<Effect>("Media\\Shaders\\postprocess");

        m_OriginalTarget = CreateTarget(CFramework.ScreenWidth, CFramework.ScreenHeight);
        m_Targets = new RenderTarget2D[NUM_LEVELS, 2];
        for (int i = 0; i < NUM_LEVELS; i++)
        {
            // Each down filter divides both dimensions by 4.
            int shift = 2 * i;
            m_Targets[i, 0] = CreateTarget(CFramework.ScreenWidth >> shift, CFramework.ScreenHeight >> shift);
            m_Targets[i, 1] = CreateTarget(CFramework.ScreenWidth >> shift, CFramework.ScreenHeight >> shift);
        }
        m_ReadTarget = m_OriginalTarget;
    }

    //--------------------------------------------------------------------------------------------------
    private RenderTarget2D CreateTarget(int width, int height)
    {
        return new RenderTarget2D(CFramework.GraphicsDevice, width, height, 1, SurfaceFormat.Color, CFramework.GraphicsDevice.PresentationParameters.MultiSampleType, CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality);
    }

    //--------------------------------------------------------------------------------------------------
    public void BeginRenderStage(RenderStage stage)
    {
        // The caller clears the stage target itself after this call.
        m_RenderStage = stage;
        m_StageBackupTarget = CFramework.GraphicsDevice.GetRenderTarget(0) as RenderTarget2D;
        CFramework.GraphicsDevice.SetRenderTarget(0, m_OriginalTarget);
    }

    //--------------------------------------------------------------------------------------------------
    public void EndRenderStage()
    {
        CFramework.GraphicsDevice.ResolveRenderTarget(0);
        CFramework.GraphicsDevice.SetRenderTarget(0, m_StageBackupTarget);
    }

    //--------------------------------------------------------------------------------------------------
    public void Begin()
    {
        m_ChainBackupTarget = CFramework.GraphicsDevice.GetRenderTarget(0) as RenderTarget2D;
        m_ReadTarget = m_OriginalTarget;
        m_iLevel = 0;
    }

    //--------------------------------------------------------------------------------------------------
    public void Render(EFFECT effect)
    {
        // The down and up filters change the working size; the combines blend with the full-size
        // original, so they write at full size.
        switch (effect)
        {
            case EFFECT.COLOR_DOWN_FILTER4:
                m_iLevel++;
                break;
            case EFFECT.COLOR_UP_FILTER4:
                m_iLevel--;
                break;
            case EFFECT.COLOR_COMBINE:
            case EFFECT.COLOR_COMBINE4:
            case EFFECT.DOF_COMBINE:
                m_iLevel = 0;
                break;
        }

        // write into the target of this size that is not being read
        RenderTarget2D write_target = m_Targets[m_iLevel, 0];
        if (write_target == m_ReadTarget)
        {
            write_target = m_Targets[m_iLevel, 1];
        }

        CFramework.GraphicsDevice.SetRenderTarget(0, write_target);

        Texture2D read_texture = m_ReadTarget.GetTexture();
        m_Effect.CurrentTechnique = m_Effect.Techniques[effect.ToString()];
        m_Effect.Parameters["g_Texture"].SetValue(read_texture);
        m_Effect.Parameters["g_OriginalTexture"].SetValue(m_OriginalTarget.GetTexture());
        m_Effect.Parameters["g_fBlurAmount"].SetValue(m_fBlurAmount);
        m_Effect.Parameters["g_fBrightPassLuminance"].SetValue(m_fBrightPassLuminance);

        CGfxHelper.DrawFullScreenQuad(Color.White, m_Effect);

        CFramework.GraphicsDevice.ResolveRenderTarget(0);
        m_ReadTarget = write_target;
    }

    //--------------------------------------------------------------------------------------------------
    public void End()
    {
        // The result goes into the target that was set at Begin and stays readable in ReadTarget.
        CFramework.GraphicsDevice.SetRenderTarget(0, m_ChainBackupTarget);
        CGfxHelper.DrawQuad(m_ReadTarget.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);
    }

    //--------------------------------------------------------------------------------------------------
    /// <summary>
    /// The mesh technique for the current render stage (the last one begun; COLOR before any).
    /// </summary>
    public string GetRenderStageTechnique()
    {
        return m_StageTechniques[(int)m_RenderStage];
    }

    //--------------------------------------------------------------------------------------------------
    // properties

    /// <summary>
    /// The stage target the scenes draw into; the same target for the program's whole run.
    /// </summary>
    public RenderTarget2D OriginalTarget
    {
        get { return m_OriginalTarget; }
    }

    /// <summary>
    /// The latest result of the chain.
    /// </summary>
    public RenderTarget2D ReadTarget
    {
        get { return m_ReadTarget; }
    }

    /// <summary>
    /// Blur scale, sent to the effect with each pass.
    /// </summary>
    public float BlurAmount
    {
        set { m_fBlurAmount = value; }
    }

    /// <summary>
    /// Luminance threshold of the bright pass, sent to the effect with each pass.
    /// </summary>
    public float BrightPassLuminance
    {
        set { m_fBrightPassLuminance = value; }
    }

    //--------------------------------------------------------------------------------------------------
    // private members

    private Effect m_Effect;
    private RenderTarget2D m_OriginalTarget;
    private RenderTarget2D[,] m_Targets;
    private RenderTarget2D m_ReadTarget;
    private RenderTarget2D m_StageBackupTarget;
    private RenderTarget2D m_ChainBackupTarget;
    private RenderStage m_RenderStage = RenderStage.COLOR;
    private int m_iLevel;
    private float m_fBlurAmount = 1.0f;
    private float m_fBrightPassLuminance = 0.5f;

    private static string[] m_StageTechniques = { "RenderSceneColorPass" };
}
